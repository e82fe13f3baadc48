/*
 * Records carry each heat athlete's attempts into vertical ranking and the ranked outcome back
 * out.
 */
using EvnoVik.Domain.Athletes;

namespace EvnoVik.Domain.Results.Vertical;

public sealed record VerticalAttemptRecord(
    int HeightCentimetres,
    int AttemptNumber,
    VerticalAttemptOutcome Outcome);

public sealed record VerticalRankingInput(
    Guid HeatAthleteId,
    IReadOnlyList<VerticalAttemptRecord> Attempts,
    ParticipationStatus ParticipationStatus = ParticipationStatus.Active,
    bool OutOfCompetition = false);

/// <summary>
/// Rank and best height are nullable, so a result can hold no placing and no cleared height.
/// </summary>
public sealed record VerticalRankingResult(
    Guid HeatAthleteId,
    int? Rank,
    int? BestHeightCentimetres,
    int FailuresAtBestHeight,
    int TotalFailures);
