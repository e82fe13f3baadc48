namespace EvnoVik.Domain.Events;

/// <summary>Round classification on an event.</summary>
public enum RoundType
{
    /// <summary>
    /// Heats is zero, so a default RoundType reads as Heats.
    /// </summary>
    Heats,

    Semifinal,

    Final,

    Qualification,

    Group
}
