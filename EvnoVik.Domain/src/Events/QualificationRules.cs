using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Events;

/// <summary>
/// The ways an athlete goes through to the next round: by rank within the heat, by time, or by a
/// qualifying standard.
/// </summary>
/// <param name="QualifiedByRank">How many qualify by their rank in the heat; 0 when there is none.</param>
/// <param name="QualifiedByTime">How many more qualify by the time they ran; 0 when there is none.</param>
/// <param name="NormCentimetres">The mark to equal or better (in cm for the field events); null when there is none.</param>
public sealed record QualificationRules(int QualifiedByRank, int QualifiedByTime, int? NormCentimetres)
{
    /// <summary>
    /// All zero: IsSet is false and Validate passes.
    /// </summary>
    public static QualificationRules None { get; } = new(0, 0, null);

    /// <summary>Whether the round has any way in: a number by rank, a number by time, or a standard.</summary>
    public bool IsSet => QualifiedByRank > 0 || QualifiedByTime > 0 || NormCentimetres is > 0;

    /// <summary>
    /// Counts must be zero or more; the standard is null or positive. Validate does not require any
    /// way in, so None is valid.
    /// </summary>
    public void Validate()
    {
        if (QualifiedByRank < 0 || QualifiedByTime < 0)
        {
            throw new DomainException("The number of qualifiers cannot be negative.");
        }

        // Null passes; 0 or a negative standard throws.
        if (NormCentimetres is <= 0)
        {
            throw new DomainException("The qualifying standard must be greater than zero.");
        }
    }
}
