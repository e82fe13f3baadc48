/*
 * Carries one club's rank and total, with per-event amounts keyed by event id.
 */
namespace EvnoVik.Domain.Results.Teams;

public sealed record ClubScore(
    Guid ClubId, int Rank, decimal Total, IReadOnlyDictionary<Guid, decimal> PerEvent);
