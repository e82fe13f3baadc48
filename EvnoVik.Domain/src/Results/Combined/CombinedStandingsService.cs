namespace EvnoVik.Domain.Results.Combined;

/// <summary>The standing of a combined-events competition: turns a list of athletes with their
/// scores into the order they stand in.
/// <para>The order it gives: the total, highest first; those out of the competition after them,
/// and the disqualified last.</para></summary>
public sealed class CombinedStandingsService
{
    /// <summary>Let <paramref name="onlyFirstParts"/> limit the scores to the combined events
    /// held so far — for the standings between the days of a multi-day competition.</summary>
    public IReadOnlyList<CombinedStanding> Rank(IReadOnlyList<CombinedAthleteInput> athletes, int? onlyFirstParts = null)
    {
        // A disqualified athlete's total is always 0, and a part without points adds 0. With
        // onlyFirstParts, only parts whose PartIndex is below it count: 4 keeps parts 0 to 3.
        var scored = (onlyFirstParts is { } count
                ? athletes.Select(a => a with { Parts = a.Parts.Where(p => p.PartIndex < count).ToList() }).ToList()
                : athletes.ToList())
            .Select(a => new Prepared(a, a.Disqualified ? 0 : a.Parts.Sum(p => p.Points ?? 0))).ToList();
        // Only athletes who are neither out of the competition nor disqualified get a rank.
        var active = scored.Where(x => !x.Input.OutOfCompetition && !x.Input.Disqualified).ToList();
        // List.Sort is not stable, so athletes with equal totals may not keep their input order.
        active.Sort(static (a, b) => Compare(a, b));

        var standings = new List<CombinedStanding>();
        int? rank = null;
        for (var i = 0; i < active.Count; i++)
        {
            var cur = active[i];
            // Equal totals share the rank of the first of them, and the next rank skips past them.
            // For example, 8000, 8000 and 7900 get ranks 1, 1 and 3.
            var samePlace = i > 0 && Compare(active[i - 1], cur) == 0;
            // Every row in a group of equal totals is flagged as an undecided tie.
            // TieDecidedByPlaces is never set here.
            var tiedWithNext = i < active.Count - 1 && Compare(cur, active[i + 1]) == 0;
            if (!samePlace) rank = i + 1;
            standings.Add(new CombinedStanding(cur.Input.Key, rank, cur.Total, false, false, false, samePlace || tiedWithNext));
        }

        // Athletes out of the competition come after the ranked ones, highest total first, with no
        // rank.
        foreach (var outOfCompetition in scored.Where(x => x.Input.OutOfCompetition && !x.Input.Disqualified).OrderByDescending(x => x.Total))
            standings.Add(new CombinedStanding(outOfCompetition.Input.Key, null, outOfCompetition.Total, false, true, false, false));

        // Disqualified athletes come last, in input order, with total 0. They keep their
        // out-of-competition flag.
        foreach (var dq in scored.Where(x => x.Input.Disqualified))
            standings.Add(new CombinedStanding(dq.Input.Key, null, 0, true, dq.Input.OutOfCompetition, false, false));

        return standings;
    }

    private static int Compare(Prepared a, Prepared b)
        => b.Total.CompareTo(a.Total);

    private sealed record Prepared(CombinedAthleteInput Input, int Total);
}
