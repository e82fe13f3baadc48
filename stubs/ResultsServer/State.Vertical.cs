// Stand-in for the results server (not part of this product): the turn and the jump-offs of the vertical flights.
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results.Vertical;

namespace EvnoVik.Stubs;

public sealed partial class State
{
    /// <summary>The jump-off of a vertical flight by heat id, once started.</summary>
    public Dictionary<Guid, JumpOffState> JumpOffs { get; } = [];

    /// <summary>
    /// The flight's athletes still in (active, not out by <see cref="VerticalRankingService"/>), and of them who is still to
    /// jump at the bar: started, neither over it nor passed; fewest attempts there first, then the order.
    /// </summary>
    public (List<HeatAthlete> StillIn, List<HeatAthlete> Up) VerticalTurnOf(Heat heat)
    {
        List<VerticalAttempt> Of(HeatAthlete row) => [.. VerticalAttempts.Where(a => a.HeatAthleteId == row.Id)];
        var stillIn = HeatAthletes.Values.Where(r => r.HeatId == heat.Id && r.ParticipationStatus == ParticipationStatus.Active
                && !new VerticalRankingService().IsEliminated([.. Of(r).OrderBy(a => a.HeightCentimetres).ThenBy(a => a.AttemptNumber)
                    .Select(a => new VerticalAttemptRecord(a.HeightCentimetres, a.AttemptNumber, a.Outcome))]))
            .OrderBy(r => r.StartingPosition).ToList();
        var up = heat.BarHeightCentimetres is not { } bar ? [] : stillIn
            .Where(r => (r.InitialHeightCentimetres ?? 0) <= bar && !Of(r).Any(a => a.HeightCentimetres == bar && a.Outcome != VerticalAttemptOutcome.Failed))
            .OrderBy(r => Of(r).Count(a => a.HeightCentimetres == bar)).ThenBy(r => r.StartingPosition).ToList();
        return (stillIn, up);
    }
}

/// <summary>A started jump-off: the athletes tied for first when it began, and their attempts in order.</summary>
public sealed record JumpOffState(VerticalJumpOff JumpOff, IReadOnlyList<Guid> Participants, List<JumpOffAttempt> Attempts)
{
    public JumpOffPlan Plan(IEnumerable<JumpOffAttempt>? attempts = null) => new JumpOffPlanner().Plan(Participants,
        JumpOff.StartHeightCentimetres, JumpOff.StepCentimetres,
        (attempts ?? Attempts).Select(x => new JumpOffAttemptRecord(x.HeatAthleteId, x.Round, x.Outcome == VerticalAttemptOutcome.Cleared)).ToList());
}
