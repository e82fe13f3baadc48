namespace EvnoVik.Domain.Results.Vertical;

/// <summary>What one vertical attempt is marked.</summary>
public enum VerticalAttemptOutcome
{
    /// <summary>
    /// Cleared is zero, so an outcome never set reads as Cleared.
    /// </summary>
    Cleared,
    Failed,
    Passed
}
