/*
 * Groups one event's athletes under its event id, and flags relays, which default to false.
 */
namespace EvnoVik.Domain.Results.Teams;

public sealed record TeamEventInput(
    Guid EventId, IReadOnlyList<TeamAthlete> Athletes, bool IsRelay = false);
