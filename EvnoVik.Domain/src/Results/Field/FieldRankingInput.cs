using EvnoVik.Domain.Athletes;

namespace EvnoVik.Domain.Results.Field;

/// <summary>
/// One starter's valid jump distances in a round, reduced to plain
/// values – callers adapt their entities to this (the same pattern as
/// <see cref="EvnoVik.Domain.Results.Qualification.QualificationCandidate"/>).
/// </summary>
public sealed record FieldRankingInput(
    Guid HeatAthleteId,
    IReadOnlyList<int> ValidDistancesCentimetres,
    ParticipationStatus ParticipationStatus = ParticipationStatus.Active,
    bool OutOfCompetition = false);

/// <summary>
/// Output counterpart of FieldRankingInput, keyed by the same HeatAthleteId. Rank and best distance
/// may both be absent.
/// </summary>
public sealed record FieldRankingResult(
    Guid HeatAthleteId,
    int? Rank,
    int? BestDistanceCentimetres);
