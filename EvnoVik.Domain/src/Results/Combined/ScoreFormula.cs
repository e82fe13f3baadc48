using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Results.Combined;

/// <summary>How a result of a combined-events event is turned into points:
/// Scale × (Threshold − result)^Exponent for the track, Scale × (result − Threshold)^Exponent
/// otherwise — rounded down.</summary>
public sealed record ScoreFormula(double Scale, double Threshold, double Exponent, int UnitFactor = 0)
{
    /// <summary>The points of a mark. When <see cref="UnitFactor"/> is above zero, the mark is
    /// multiplied by it before the formula is applied.</summary>
    public int Points(double result, bool isTrack)
    {
        // A mark of zero or less scores nothing.
        if (result <= 0) return 0;
        // For example, a factor of 100 turns a mark of 1.80 into 180 before the formula is
        // applied.
        if (UnitFactor > 0) result *= UnitFactor;
        var difference = isTrack ? Threshold - result : result - Threshold;
        // A mark at or beyond the threshold scores 0. This also keeps Math.Pow away from a
        // negative base.
        if (difference <= 0) return 0;
        var points = Scale * Math.Pow(difference, Exponent);
        // Example: Scale 2, Threshold 10, Exponent 2, track mark 7 gives 2 × 3² = 18.
        return double.IsNaN(points) || double.IsInfinity(points) ? 0 : (int)Math.Floor(points);
    }

    public void Validate()
    {
        // Threshold is not checked. Only Scale and Exponent must be positive.
        if (Scale <= 0 || Exponent <= 0) throw new DomainException("A and C of the scoring formula must be greater than zero.");
        if (UnitFactor < 0) throw new DomainException("The unit factor cannot be negative.");
    }
}
