using System;
using System.Collections.Generic;
using EvnoVik.Desktop.Core.Localization;

namespace EvnoVik.Desktop.Core.Cis;

/// <summary>One heat card on the information display.</summary>
public sealed record CisHeatCard(Guid EventId, int RoundNumber, string Title, string Detail, IReadOnlyList<CisAthleteLine> Lines, string Mark, string? Clock = null, string ClockState = "", string Heights = "", string Later = "")
{
    /// <summary>
    /// An empty clock string still counts as a clock; only null hides it.
    /// </summary>
    public bool HasClock => Clock is not null;
}

/// <summary>One group of the competition plan: an event round with its clock time.</summary>
public sealed record CisTimetableItem(TimetableRowInfo Row, bool Running)
{
    /// <summary>
    /// A single-round event (RoundCount 0 or 1) shows only the event name, without a localized
    /// round name.
    /// </summary>
    public string Title => Row.RoundCount <= 1 ? Row.EventName : $"{Row.EventName} - {Loc.T(Row.RoundName)}";
    /// <summary>
    /// An unset time gives an empty string.
    /// </summary>
    public string Time => Row.Time?.ToString("HH:mm") ?? string.Empty;
    public bool Done => Row.AllClosed;
}
