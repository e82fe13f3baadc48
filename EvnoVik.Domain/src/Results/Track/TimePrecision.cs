namespace EvnoVik.Domain.Results.Track;

/// <summary>The precision a result is expressed in.</summary>
public enum TimePrecision
{
    /// <summary>
    /// Declared finest first; a default TimePrecision is Hundredths.
    /// </summary>
    Hundredths,
    Tenths,
    Seconds
}
