namespace EvnoVik.Domain.Results.Field;

/// <summary>The lifecycle of a field event.</summary>
public enum FieldPhase
{
    /// <summary>
    /// Preliminary is zero, so a default FieldPhase reads as Preliminary.
    /// </summary>
    Preliminary,
    Final,
    Completed
}
