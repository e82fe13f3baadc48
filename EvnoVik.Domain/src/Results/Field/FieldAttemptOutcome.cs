namespace EvnoVik.Domain.Results.Field;

/// <summary>What one field attempt is marked.</summary>
public enum FieldAttemptOutcome
{
    /// <summary>
    /// Valid is zero, so an outcome never set reads as Valid.
    /// </summary>
    Valid,
    Foul,
    Pass
}
