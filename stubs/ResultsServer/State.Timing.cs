// Stand-in for the results server (not part of this product): what the timing programs leave with the competition.
using EvnoVik.Domain.Competitions;
using EvnoVik.Domain.Events;

namespace EvnoVik.Stubs;

public sealed partial class State
{
    /// <summary>The clock of each screen channel ("tv", "stadium") of a competition.</summary>
    public List<TeleState> TeleStates { get; } = [];

    /// <summary>The pictures of the take-off camera.</summary>
    public List<TakeoffImage> TakeoffImages { get; } = [];

    /// <summary>
    /// The event's number in the timing programs' files: its place in the competition's timetable,
    /// counted from one, in the order the events are listed.
    /// </summary>
    public int LynxNumber(CompetitionEvent ev) =>
        Events.Values.Where(e => e.CompetitionId == ev.CompetitionId).OrderBy(e => e.ScheduledDate).ThenBy(e => e.ScheduledTime)
            .ToList().IndexOf(ev) + 1;

    /// <summary>The competition's heat the timing programs name by event, round and heat number.</summary>
    public Heat HeatByNumbers(Guid competitionId, int ev, int round, int heat) =>
        Heats.Values.FirstOrDefault(h => h.Number == heat && Rounds[h.RoundId].Number == round
            && EventOf(h) is { } e && e.CompetitionId == competitionId && LynxNumber(e) == ev)
        ?? throw new KeyNotFoundException($"The competition has no heat {ev}-{round}-{heat}.");
}
