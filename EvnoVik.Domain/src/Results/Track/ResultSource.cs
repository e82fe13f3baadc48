namespace EvnoVik.Domain.Results.Track;

/// <summary>Where a time came from — typed in, or read from a timing device.</summary>
public enum ResultSource
{
    /// <summary>
    /// Manual is zero, so a default ResultSource reads as typed in.
    /// </summary>
    Manual,
    FinishLynx,
    Omega,
    Imported
}
