/*
 * An athlete's heat and round ranks, with optional best mark, heat and raw time.
 */
namespace EvnoVik.Domain.Results.Qualification;

public sealed record QualificationCandidate(
    Guid HeatAthleteId,
    int? HeatRank,
    int? RoundRank,
    int? BestValueCentimetres = null,
    Guid? HeatId = null,
    long? RawMicroseconds = null);
