/*
 * Records describing one athlete's per-part points and ranks, plus out-of-competition and
 * disqualification flags.
 */
using EvnoVik.Domain.Athletes;

namespace EvnoVik.Domain.Results.Combined;

/// <summary>
/// PartIndex identifies the part. Points and PartRank are nullable, so a part can be present
/// without a score.
/// </summary>
public sealed record CombinedPartScore(
    int PartIndex,
    int? Points,
    int? PartRank);

public sealed record CombinedAthleteInput(
    Guid Key,
    bool OutOfCompetition,
    bool Disqualified,
    IReadOnlyList<CombinedPartScore> Parts);
