/*
 * Holds one vertical-jump attempt at a bar height and checks it when built; RecordedAt stays null
 * until MarkRecorded sets it.
 */
using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Results.Vertical;

public sealed class VerticalAttempt : Entity
{
    public Guid HeatAthleteId { get; private set; }
    public int HeightCentimetres { get; private set; }
    public int AttemptNumber { get; private set; }
    public VerticalAttemptOutcome Outcome { get; private set; }
    public DateTimeOffset? RecordedAt { get; private set; }

    /// <summary>
    /// Sets nothing, so every property keeps its default and the public constructor's checks never
    /// run.
    /// </summary>
    private VerticalAttempt()
    {
    }

    public VerticalAttempt(Guid id, Guid heatAthleteId, int heightCentimetres, int attemptNumber, VerticalAttemptOutcome outcome)
    {
        if (heightCentimetres <= 0)
            throw new DomainException("Height must be greater than zero.");

        // Only attempts 1, 2 or 3 at one height pass, so 0 or 4 throws.
        if (attemptNumber < 1 || attemptNumber > 3)
            throw new DomainException("Attempt number at a height must be between 1 and 3.");

        Id = id;
        HeatAthleteId = heatAthleteId;
        HeightCentimetres = heightCentimetres;
        AttemptNumber = attemptNumber;
        Outcome = outcome;
    }

    /// <summary>
    /// Overwrites any earlier timestamp.
    /// </summary>
    public void MarkRecorded(DateTimeOffset at) => RecordedAt = at;
}
