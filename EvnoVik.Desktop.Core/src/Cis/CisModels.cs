using System;
using System.Collections.Generic;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Desktop.Core.Offline;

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


/// <summary>
/// Display marks the CIS panel keeps per athlete (END OF ROUND, REGROUP, END OF
/// FLIGHT). The operator writes a mark next to the athlete's 1st-5th round figures instead of
/// paper clips or masking tape on the results printout.
/// </summary>
public enum CisMark
{
    /// <summary>No mark.</summary>
    None,

    /// <summary>The athlete has used the attempts allowed in this round (wind-measurement rule).</summary>
    EndOfRound,

    /// <summary>Repêchage — regrouping.</summary>
    Regroup,

    /// <summary>Left the competition.</summary>
    EndOfFlight,

    /// <summary>Clears the bar — queued for the next height.</summary>
    BarUp,
}

/// <summary>
/// Server boundary of the CIS panel. Every method re-reads the server state and returns it
/// fully formatted, so the panel never interprets result text or status codes itself.
/// </summary>
public interface ICisSource
{
    /// <summary>Competitions the client may open (CIS permission).</summary>
    Task<IReadOnlyList<CompetitionInfo>> CompetitionsAsync(CancellationToken ct = default);

    /// <summary>Everything the write-up grid shows for the whole competition.</summary>
    Task<CisInfo> CisAsync(Guid competitionId, CancellationToken ct = default);

    /// <summary>One active round of one track or jump event (decathlon track fallback).</summary>
    Task<RoundWithSummaryInfo> RoundAsync(Guid competitionEventId, int round, CancellationToken ct = default);
}

/// <summary>
/// A named saved list of athletes ("GY 11", "Favourites", ...) like the SIS favourite lists:
/// the writer keeps the few lanes in flight in hand without scrolling the whole field.
/// </summary>
public interface IFavouriteStore
{
    /// <summary>Whether the bib is on the favourites list.</summary>
    bool Contains(string bib);

    /// <summary>Adds the bib if absent, removes it if present — the <c>*</c> key of the call room.</summary>
    void Toggle(string bib);
}

/// <summary>One athlete line of a heat card ("Last", "Up now", "Next").</summary>
public sealed class CisAthleteLine(string label, CisAthleteInfo athlete, bool isFavourite, bool isNow = false) : ObservableObject
{
    private bool _isFavourite = isFavourite;

    public string Label { get; } = label;
    public CisAthleteInfo Athlete { get; } = athlete;

    /// <summary>The athlete who is up now; the card shows that line strongest.</summary>
    public bool IsNow { get; } = isNow;

    public string Bib => Athlete.Bib;

    public bool IsFavourite { get => _isFavourite; set => Set(ref _isFavourite, value); }
}

/// <summary>One result row on the page; the cells are the attempts or the marks per height.</summary>
public sealed class CisRowViewModel(ResultRowInfo row, bool isFavourite, bool track, IReadOnlyList<CisHeightCell>? cells = null) : ObservableObject
{
    private bool _isFavourite = isFavourite;

    public ResultRowInfo Row { get; } = row;

    /// <summary>Track rows show the lane; field rows show the attempts.</summary>
    public bool Track { get; } = track;

    public IReadOnlyList<CisHeightCell> Cells { get; } = cells ?? [];

    public string Bib => Row.Bib;

    public bool IsFavourite { get => _isFavourite; set => Set(ref _isFavourite, value); }
}

/// <summary>One heat or flight on the page, with the heads of its columns.</summary>
/// <param name="Heights">The bar raises on one line; empty where there is no bar.</param>
/// <param name="Columns">The heads of the cells: bar heights or attempt numbers; null for track.</param>
public sealed record CisHeatGroup(string Title, IReadOnlyList<CisRowViewModel> Rows, string Heights,
    IReadOnlyList<CisHeightCell>? Columns, string StartHeightTitle, string LaneTitle);

/// <summary>One cell of the grid: the text, whether it stands at the bar now, and whether it is the start height.</summary>
public sealed record CisHeightCell(string Text, bool AtBar, bool IsStart);
