namespace EvnoVik.Domain.Results;

/// <summary>
/// The wind of a race result.
/// </summary>
public static class WindReading
{
    /// <summary>
    /// The wind, rounded the way a wind gauge reads: up, to a tenth of a
    /// metre per second.
    /// </summary>
    public static decimal? Round(decimal? wind) => wind is { } value ? Math.Ceiling(value * 10) / 10 : null;
}
