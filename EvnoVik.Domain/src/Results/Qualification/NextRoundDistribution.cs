namespace EvnoVik.Domain.Results.Qualification;

/// <summary>
/// Position is 1-based, in the order athletes were put into that heat.
/// </summary>
public sealed record NextRoundPlacement(Guid HeatAthleteId, int HeatIndex, int Position);

/// <summary>
/// Distributes round-qualified athletes over the heats of the next round.
/// </summary>
public static class NextRoundDistribution
{
    /// <summary>
    /// Plain serpentine over an order already sorted best first: first
    /// row forwards, second backwards, and so on.
    /// </summary>
    public static IReadOnlyList<NextRoundPlacement> Serpentine(
        IReadOnlyList<Guid> athletesBestFirst,
        int heatCount)
    {
        // Also keeps the division and modulo below from dividing by zero.
        if (heatCount <= 0)
            throw new ArgumentOutOfRangeException(nameof(heatCount));

        var placements = new List<NextRoundPlacement>();
        var filled = new int[heatCount];

        for (var i = 0; i < athletesBestFirst.Count; i++)
        {
            var row = i / heatCount;
            var column = i % heatCount;
            // Example with 3 heats: athletes 0..8 go to heats 0,1,2,2,1,0,0,1,2.
            var heatIndex = row % 2 == 0 ? column : heatCount - 1 - column;

            filled[heatIndex]++;
            placements.Add(new NextRoundPlacement(athletesBestFirst[i], heatIndex, filled[heatIndex]));
        }

        return placements;
    }

    /// <summary>
    /// Serpentine order, but within a row an athlete prefers the free heat
    /// holding the fewest members of their own group (e.g. their own club).
    /// The last athletes of a row take the remaining heats regardless.
    /// </summary>
    public static IReadOnlyList<NextRoundPlacement> SerpentineApart(
        IReadOnlyList<Guid> athletesBestFirst,
        int heatCount,
        Func<Guid, string?> groupOf)
    {
        if (heatCount <= 0)
            throw new ArgumentOutOfRangeException(nameof(heatCount));

        var placements = new List<NextRoundPlacement>();
        var filled = new int[heatCount];
        // Group keys already placed in each heat, used to keep groups apart.
        var members = Enumerable.Range(0, heatCount).Select(_ => new List<string>()).ToList();

        for (var start = 0; start < athletesBestFirst.Count; start += heatCount)
        {
            var row = start / heatCount;
            var rowAthletes = athletesBestFirst.Skip(start).Take(heatCount).ToList();
            // A short last row uses only the first heats in its direction, as in Serpentine.
            var order = Enumerable.Range(0, heatCount)
                .Select(column => row % 2 == 0 ? column : heatCount - 1 - column)
                .Take(rowAthletes.Count)
                .ToList();

            foreach (var athleteId in rowAthletes)
            {
                var athleteGroup = groupOf(athleteId);
                // Ties on group count go to the heat earliest in this row's direction. An athlete
                // without a group simply takes the next one.
                var heatIndex = athleteGroup is null
                    ? order[0]
                    : order.OrderBy(h => members[h].Count(m => m == athleteGroup))
                           .ThenBy(order.IndexOf)
                           .First();

                // Each heat receives exactly one athlete per row, so heat sizes always match
                // Serpentine.
                order.Remove(heatIndex);
                filled[heatIndex]++;
                if (athleteGroup is not null)
                    members[heatIndex].Add(athleteGroup);
                placements.Add(new NextRoundPlacement(athleteId, heatIndex, filled[heatIndex]));
            }
        }

        return placements;
    }
}
