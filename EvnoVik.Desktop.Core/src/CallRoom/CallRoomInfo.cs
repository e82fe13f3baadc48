using System;
using System.Collections.Generic;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;

namespace EvnoVik.Desktop.Core.CallRoom;

// A heat in the call-room strip: identity plus when it runs and where it
// stands, need, status and how full, as the call room knows it.
public sealed record CallRoomHeatInfo(
    Guid HeatId,
    Guid CompetitionEventId,
    string Name,
    DateOnly? Date,
    TimeOnly? Time,
    HeatStatus Status,
    bool Open,
    bool Closed,
    int Athletes,
    int CalledIn)
{
    /// <summary>
    /// 24-hour clock with leading zeros, so a heat at five past nine shows "09:05", not "9:05 AM".
    /// A heat with no time yet shows empty text rather than a placeholder.
    /// </summary>
    public string TimeText => Time?.ToString("HH:mm") ?? string.Empty;

    /// <summary>
    /// Day first, then month, then four-digit year, each zero-padded and joined by literal dots. A
    /// heat without a date yields empty text, so the column stays blank.
    /// </summary>
    public string DateText => Date?.ToString("dd.MM.yyyy") ?? string.Empty;

    // The call window, in words; empty while it is neither open nor closed.
    public string OpenText => Closed
        ? Loc.T("closed")
        : (Open ? Loc.T("open") : string.Empty);

    // Checked in / expected, so the notifier sees at a glance how much of
    // the heat has shown up yet.
    public string CountText => $"{CalledIn} / {Athletes}";
}

// One row of the call-room board: a heat-athlete join with who the athlete
// is and whether and when they checked in.
public sealed record CallRoomAthleteInfo(
    Guid HeatAthleteId,
    string Bib,
    string Name,
    string Club,
    int? Lane,
    int Position,
    DateTimeOffset? CalledInAt,
    ParticipationStatus Status)
{
    // The local check-in time, or DNE for an athlete who did not enter.
    public string ShowedUpText => CalledInAt?.ToLocalTime().ToString("HH:mm:ss")
        ?? (Status == ParticipationStatus.Dne ? "DNE" : string.Empty);

    // Whether the athlete has been called in.
    public bool ShowedUp => CalledInAt is not null;

    // An athlete marked DNE counts as missing.
    public bool Missing => Status == ParticipationStatus.Dne;
}

// The heat currently in the call room's view: identity plus its call
// window, whether it has started, and one row per athlete in the heat.
public sealed record CallRoomInfo(
    Guid HeatId,
    Guid CompetitionId,
    string Name,
    bool Open,
    bool Closed,
    bool Started,
    IReadOnlyList<CallRoomAthleteInfo> Athletes);
