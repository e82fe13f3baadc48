/*
 * Splits a list of event entries into heats of near-equal size, each of which fits the lane count.
 * CalculateHeatSizes picks the sizes, and GenerateBalanced cuts the entry list into consecutive
 * slices of those sizes, in list order, as GeneratedHeat values numbered from one inside a
 * HeatGenerationPlan.
 */
namespace EvnoVik.Domain.Events;

public sealed class HeatGenerationService
{
    public IReadOnlyList<int> CalculateHeatSizes(int entryCount, int laneCount)
    {
        if (entryCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(entryCount));
        }

        if (laneCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(laneCount));
        }

        // This uses the fewest heats that hold every entry, then spreads the entries as evenly as
        // possible, with the first heats one larger: 17 entries on 8 lanes gives 3 heats, base 5
        // and remainder 2, so the sizes are 6, 6 and 5, and no size exceeds laneCount.
        var heatCount = (int)Math.Ceiling(entryCount / (double)laneCount);
        var baseSize = entryCount / heatCount;
        var remainder = entryCount % heatCount;
        var sizes = new List<int>();

        for (var i = 0; i < heatCount; i++)
        {
            var size = baseSize;
            if (i < remainder)
            {
                size++;
            }

            sizes.Add(size);
        }

        return sizes;
    }

    public HeatGenerationPlan GenerateBalanced(IReadOnlyList<Guid> eventEntryIds, int laneCount)
    {
        if (eventEntryIds.Count == 0)
        {
            throw new ArgumentException("At least one event entry is required.", nameof(eventEntryIds));
        }

        var sizes = CalculateHeatSizes(eventEntryIds.Count, laneCount);
        var heats = new List<GeneratedHeat>();
        var current = 0;

        for (var i = 0; i < sizes.Count; i++)
        {
            var size = sizes[i];
            // Entries are not reordered or seeded; each heat takes the next block of the input, so
            // with sizes 6, 6 and 5, heat 2 gets entries 7 to 12.
            var entries = eventEntryIds.Skip(current).Take(size).ToList();
            heats.Add(new GeneratedHeat(i + 1, entries));
            current += size;
        }

        return new HeatGenerationPlan(heats);
    }
}

public sealed class HeatGenerationPlan
{
    public IReadOnlyList<GeneratedHeat> Heats { get; }

    public HeatGenerationPlan(IReadOnlyList<GeneratedHeat> heats)
    {
        Heats = heats;
    }
}

public sealed class GeneratedHeat
{
    public int HeatNumber { get; }
    public IReadOnlyList<Guid> EventEntryIds { get; }

    public GeneratedHeat(int heatNumber, IReadOnlyList<Guid> eventEntryIds)
    {
        HeatNumber = heatNumber;
        EventEntryIds = eventEntryIds;
    }
}
