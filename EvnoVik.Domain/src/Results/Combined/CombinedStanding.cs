namespace EvnoVik.Domain.Results.Combined;

/// <summary>A combined-events team or athlete in the order the service ranks it in, and how the
/// tie between consecutive rows was settled.</summary>
/// <param name="Key">The athlete — or the team.</param>
public sealed record CombinedStanding(
    Guid Key,
    int? Rank,                     // where in the order they stand — absent for those out of the competition
    int Total,
    bool Disqualified, bool OutOfCompetition,
    bool TieDecidedByPlaces,       // separate places were awarded for a tie in the combined score
    bool TieNotDecided);           // a tie that was not broken
