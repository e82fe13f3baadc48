namespace EvnoVik.Domain.Events;

/// <summary>
/// One heat of a start list generated on the machine.
/// </summary>
public sealed class GeneratedStartListHeat
{
    /// <summary>
    /// The heat number and the athletes list are stored as given; nothing here checks the range,
    /// the lane order or duplicates.
    /// </summary>
    public GeneratedStartListHeat(int heatNumber, IReadOnlyList<LaneAssignment> athletes)
    {
        HeatNumber = heatNumber;
        Athletes = athletes;
    }

    public int HeatNumber { get; }
    public IReadOnlyList<LaneAssignment> Athletes { get; }
}
