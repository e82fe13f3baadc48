namespace EvnoVik.Domain.Events;

/// <summary>How a round uses the lanes of the track.</summary>
public enum RaceKind
{
    /// <summary>Not run in lanes at all.</summary>
    NotInLanes,
    /// <summary>Run on the straight.</summary>
    Straight,
    /// <summary>Run in lanes around a bend.</summary>
    Bend,
    /// <summary>One lap of the track.</summary>
    OneLap,
    /// <summary>Run around the bend of an indoor track.</summary>
    IndoorBend
}
