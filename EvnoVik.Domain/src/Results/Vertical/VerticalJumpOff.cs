using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Results.Vertical;

/// <summary>
/// The jump-off of a vertical jump heat: the height the bar starts at and the step it moves by between rounds.
/// </summary>
public sealed class VerticalJumpOff : Entity
{
    public Guid HeatId { get; private set; }
    public int StartHeightCentimetres { get; private set; }
    public int StepCentimetres { get; private set; }
    /// <summary>
    /// This constructor sets nothing and skips the checks of the public constructor.
    /// </summary>
    private VerticalJumpOff() { }
    public VerticalJumpOff(Guid id, Guid heatId, int startHeightCentimetres, int stepCentimetres)
    {
        // Start and step must be positive. Bad input throws before any property is set.
        if (startHeightCentimetres <= 0) throw new DomainException("Jump-off start height must be greater than zero.");
        if (stepCentimetres <= 0) throw new DomainException("Jump-off step must be greater than zero.");
        Id = id; HeatId = heatId; StartHeightCentimetres = startHeightCentimetres; StepCentimetres = stepCentimetres;
    }
}

/// <summary>
/// One jump-off attempt of an athlete: its round, bar height and outcome.
/// </summary>
public sealed class JumpOffAttempt : Entity
{
    public Guid HeatAthleteId { get; private set; }
    public int Round { get; private set; }
    public int HeightCentimetres { get; private set; }
    public VerticalAttemptOutcome Outcome { get; private set; }
    /// <summary>
    /// Like VerticalJumpOff, the parameterless constructor skips these checks.
    /// </summary>
    private JumpOffAttempt() { }
    public JumpOffAttempt(Guid id, Guid heatAthleteId, int round, int heightCentimetres, VerticalAttemptOutcome outcome)
    {
        // Rounds count from 1.
        if (round <= 0) throw new DomainException("Jump-off round must be greater than zero.");
        if (heightCentimetres <= 0) throw new DomainException("Height must be greater than zero.");
        // Every outcome but Passed is accepted, and a pass in the jump-off throws.
        if (outcome == VerticalAttemptOutcome.Passed) throw new DomainException("A jump-off attempt cannot be passed.");
        Id = id; HeatAthleteId = heatAthleteId; Round = round; HeightCentimetres = heightCentimetres; Outcome = outcome;
    }
}

/// <summary>One jump-off attempt of an athlete in a round.</summary>
public sealed record JumpOffAttemptRecord(Guid HeatAthleteId, int Round, bool Cleared);

/// <summary>The state of a jump-off.</summary>
/// <param name="IsDecided">Whether the jump-off is decided.</param>
/// <param name="WinnerId">The winner, or <c>null</c> if there is none.</param>
/// <param name="CurrentRound">The current round.</param>
/// <param name="NextHeightCentimetres">The bar in the next round.</param>
/// <param name="Remaining">Who is still in.</param>
/// <param name="Pending">Did not jump in this round yet.</param>
/// <param name="Placements">The places from the jump-off.</param>
public sealed record JumpOffPlan(bool IsDecided, Guid? WinnerId, int CurrentRound, int NextHeightCentimetres,
    IReadOnlyList<Guid> Remaining, IReadOnlyList<Guid> Pending, IReadOnlyList<JumpOffPlacement> Placements);

/// <summary>The place an athlete got in the jump-off.</summary>
public sealed record JumpOffPlacement(Guid HeatAthleteId, int Rank);
