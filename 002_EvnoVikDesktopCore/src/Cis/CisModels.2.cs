using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Offline;

namespace EvnoVik.Desktop.Core.Cis;

/// <summary>
/// Display marks the CIS panel keeps per athlete (ICT.md §12.5: END OF ROUND, REGROUP, END OF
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
