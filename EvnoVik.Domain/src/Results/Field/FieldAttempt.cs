using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Results.Field;

/// <summary>
/// One attempt at a field starter within a heat: a valid jump (distance)
/// or a foul. <see cref="AttemptNumber"/> is the round (1..n) the attempt
/// counts in.
/// </summary>
public sealed class FieldAttempt : Entity
{
    public Guid HeatAthleteId { get; private set; }
    public int AttemptNumber { get; private set; }
    public FieldAttemptOutcome Outcome { get; private set; }

    /// <summary>Set for valid attempts only; integer centimetres.</summary>
    public int? DistanceCentimetres { get; private set; }

    /// <summary>Wind in m/s, rounded; null when none was given.</summary>
    public decimal? Wind { get; private set; }

    public DateTimeOffset? RecordedAt { get; private set; }

    /// <summary>
    /// Each call overwrites the previous time; RecordedAt stays null until it is called.
    /// </summary>
    public void MarkRecorded(DateTimeOffset at) => RecordedAt = at;

    private FieldAttempt()
    {
    }

    public FieldAttempt(
        Guid id,
        Guid heatAthleteId,
        int attemptNumber,
        FieldAttemptOutcome outcome,
        int? distanceCentimetres = null,
        decimal? wind = null)
    {
        // Attempt numbers start at 1.
        if (attemptNumber <= 0)
            throw new DomainException("Attempt number must be greater than zero.");

        // Valid attempts must carry a positive distance. Any other outcome must carry none.
        if (outcome == FieldAttemptOutcome.Valid)
        {
            if (distanceCentimetres is null or <= 0)
                throw new DomainException("A valid attempt requires a distance greater than zero.");
        }
        else if (distanceCentimetres is not null)
        {
            throw new DomainException("Only a valid attempt can have a distance.");
        }

        Id = id;
        HeatAthleteId = heatAthleteId;
        AttemptNumber = attemptNumber;
        Outcome = outcome;
        DistanceCentimetres = distanceCentimetres;
        // Wind is stored only in its rounded form.
        Wind = WindReading.Round(wind);
    }
}
