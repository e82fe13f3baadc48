/*
 * Pairs a club id with an optional rank and a decimal score.
 */
namespace EvnoVik.Domain.Results.Teams;

public sealed record TeamAthlete(Guid ClubId, int? Rank, decimal Score);
