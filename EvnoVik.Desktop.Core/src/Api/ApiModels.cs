/*
 * Immutable records for a user session with role-based permission flags, next-round proposals, an
 * app version, realtime change messages and entry log rows that format localized text, plus an
 * exception that carries a status code.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using EvnoVik.Desktop.Core.Localization;


namespace EvnoVik.Desktop.Core.Api;


public sealed record UserSession(string UserName, string DisplayName, IReadOnlyList<string> Roles)
{
    public const string Administrator = "Administrator";
    public const string Secretary = "Secretary";
    public const string Referee = "Referee";

    /// <summary>
    /// A session with no roles, so every permission flag below is false.
    /// </summary>
    public static UserSession SignedOut { get; } = new(string.Empty, string.Empty, Array.Empty<string>());
    public bool CanConfirmResults => Roles.Contains(Secretary) || Roles.Contains(Administrator);
    /// <summary>
    /// Role names match exactly and case-sensitively; ClubManager can manage but cannot confirm
    /// results.
    /// </summary>
    public bool CanManage => CanConfirmResults || Roles.Contains("ClubManager");
    public bool CanSetWind => CanManage;
    public string RolesText => string.Join(", ", Roles);
}


public sealed record NextRoundSelectionInfo(Guid HeatAthleteId, QualificationMark? Mark = null);

public sealed record NextRoundProposalInfo(
    Guid RoundId,
    Guid? NextRoundId,
    int NextRoundHeatCount,
    bool RoundFinished,
    IReadOnlyList<NextRoundAthleteInfo> Athletes);

public sealed record ResultsAppVersion(string Version, string Url, long Bytes);

public sealed record RealtimeMessage(
    string Type,
    Guid CompetitionId,
    Guid? CompetitionEventId,
    Guid? HeatId,
    DateTimeOffset OccurredAt);

public sealed record EntryLogRow(DateTimeOffset At, string Club, string Athlete, string Event, string Action, string UserName, bool New)
{
    /// <summary>
    /// An Action of "Added" shows "entered" and any other value shows "taken out"; the time is
    /// converted to local time first.
    /// </summary>
    public string Text => $"{At.ToLocalTime():dd.MM HH:mm}  {Club}: {Athlete} - {Event} ({Loc.T(Action == "Added" ? "entered" : "taken out")})";
}

public sealed class ApiException(string message, int statusCode) : Exception(message)
{
    public int StatusCode { get; } = statusCode;
}
