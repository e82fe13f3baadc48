// Stand-in for the results server (not part of this product): the jump-offs of the vertical flights.
using EvnoVik.Domain.Results.Vertical;

namespace EvnoVik.Stubs;

public sealed partial class State
{
    /// <summary>The jump-off of a vertical flight by heat id, once started.</summary>
    public Dictionary<Guid, JumpOffState> JumpOffs { get; } = [];
}

/// <summary>A started jump-off: the athletes tied for first when it began, and their attempts in order.</summary>
public sealed record JumpOffState(VerticalJumpOff JumpOff, IReadOnlyList<Guid> Participants, List<JumpOffAttempt> Attempts)
{
    public JumpOffPlan Plan(IEnumerable<JumpOffAttempt>? attempts = null) => new JumpOffPlanner().Plan(Participants,
        JumpOff.StartHeightCentimetres, JumpOff.StepCentimetres,
        (attempts ?? Attempts).Select(x => new JumpOffAttemptRecord(x.HeatAthleteId, x.Round, x.Outcome == VerticalAttemptOutcome.Cleared)).ToList());
}
