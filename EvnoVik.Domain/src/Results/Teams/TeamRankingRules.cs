/*
 * Bundles ranking type, per-club counts and points by place, with MaxResultsPerClub defaulting to
 * zero.
 */
namespace EvnoVik.Domain.Results.Teams;

public sealed record TeamRankingRules(
    TeamRankingType Type, int BestPerClub, int ResultsCount, IReadOnlyList<decimal> PointsByPlace, int MaxResultsPerClub = 0);
