/*
 * Scores clubs over a set of events and ranks them. By-place rules give each event's top placings
 * points from a table and collect them, so a per-club cap can keep only the best; other rules add
 * athletes' own scores straight into club totals. Clubs are sorted by total with ties broken by
 * best ranks, and equal clubs share a position.
 */
namespace EvnoVik.Domain.Results.Teams;

public sealed class TeamRankingService
{
    public IReadOnlyList<ClubScore> Calculate(TeamRankingRules rules, IReadOnlyList<TeamEventInput> events)
    {
        var clubs = new Dictionary<Guid, Totals>();
        var scoringResults = new List<(Guid ClubId, Guid EventId, decimal Points, int Rank, bool ExtraResult)>();
        foreach (var ev in events)
        {
            if (rules.Type == TeamRankingType.ByPlace) scoringResults.AddRange(PointsByPlace(rules, ev));
            else ScoreByAthlete(rules, ev, clubs);
        }

        foreach (var clubResults in scoringResults.GroupBy(x => x.ClubId))
        {
            // Relay results always count; the others are capped at MaxResultsPerClub by highest
            // points, then better rank, unless the cap is zero or less.
            var selected = clubResults.Where(x => x.ExtraResult).Concat(
                rules.MaxResultsPerClub > 0
                    ? clubResults.Where(x => !x.ExtraResult).OrderByDescending(x => x.Points).ThenBy(x => x.Rank).Take(rules.MaxResultsPerClub)
                    : clubResults.Where(x => !x.ExtraResult));
            foreach (var result in selected)
                Club(clubs, clubResults.Key).Add(result.EventId, result.Points, result.Rank);
        }

        var ordered = clubs.Values.OrderBy(x => x, Comparer<Totals>.Create(Compare)).ToList();
        var scores = new List<ClubScore>();
        var position = 1;
        for (var i = 0; i < ordered.Count; i++)
        {
            // Equal clubs share a position, so totals 10, 10, 8 give positions 1, 1, 3.
            if (i > 0 && Compare(ordered[i - 1], ordered[i]) != 0) position = i + 1;
            scores.Add(new ClubScore(ordered[i].ClubId, position, ordered[i].Total, ordered[i].PerEvent));
        }
        return scores;
    }

    private static IEnumerable<(Guid ClubId, Guid EventId, decimal Points, int Rank, bool ExtraResult)> PointsByPlace(TeamRankingRules rules, TeamEventInput ev)
    {
        // A capped relay event scores only one team per club.
        var eventRules = ev.IsRelay && rules.MaxResultsPerClub > 0 ? rules with { BestPerClub = 1 } : rules;
        // Grouping by club breaks rank order, so results are sorted by rank again.
        var ordered = BestPerClub(eventRules, ev.Athletes.Where(a => a.Rank.HasValue).OrderBy(a => a.Rank)).OrderBy(a => a.Rank).ToList();
        var place = 0;
        for (var i = 0; i < rules.PointsByPlace.Count && i < ordered.Count; i++)
        {
            // Ties share the first tied index: ranks 1, 2, 2, 4 give places 0, 1, 1, 3. Entries
            // beyond the table's length score nothing.
            if (i > 0 && ordered[i].Rank != ordered[i - 1].Rank) place = i;
            yield return (ordered[i].ClubId, ev.EventId, rules.PointsByPlace[place], place, ev.IsRelay);
        }
    }

    private static void ScoreByAthlete(TeamRankingRules rules, TeamEventInput ev, Dictionary<Guid, Totals> clubs)
    {
        // Combined points take every athlete by score; other types take only ranked athletes, in
        // rank order.
        var ranked = rules.Type == TeamRankingType.ByCombinedPoints
            ? BestPerClub(rules, ev.Athletes.OrderByDescending(a => a.Score))
            : BestPerClub(rules, ev.Athletes.Where(a => a.Rank.HasValue).OrderBy(a => a.Rank));
        // Unranked athletes get int.MaxValue, so they trail in tie-breaks.
        foreach (var athlete in ranked) Club(clubs, athlete.ClubId).Add(ev.EventId, athlete.Score, athlete.Rank ?? int.MaxValue);
    }

    private static IEnumerable<TeamAthlete> BestPerClub(TeamRankingRules rules, IEnumerable<TeamAthlete> ordered)
    {
        var grouped = ordered.GroupBy(a => a.ClubId);
        // Within each club the incoming order holds, so Take keeps that club's best N; zero or
        // less keeps all.
        return rules.BestPerClub > 0 ? grouped.SelectMany(g => g.Take(rules.BestPerClub)) : grouped.SelectMany(g => g);
    }

    private static Totals Club(Dictionary<Guid, Totals> clubs, Guid clubId)
    {
        if (!clubs.TryGetValue(clubId, out var value)) clubs[clubId] = value = new Totals(clubId);
        return value;
    }

    private static int Compare(Totals a, Totals b)
    {
        // Higher total comes first, then sorted ranks are compared pairwise, with the lower rank
        // winning.
        if (a.Total != b.Total) return b.Total.CompareTo(a.Total);
        var ranks = a.Ranks.Order().ToList();
        var otherRanks = b.Ranks.Order().ToList();
        for (var i = 0; i < Math.Min(ranks.Count, otherRanks.Count); i++)
            if (ranks[i] != otherRanks[i]) return ranks[i].CompareTo(otherRanks[i]);
        // When one list runs out, a club with no ranks goes after the other; otherwise the club
        // with fewer ranks goes first.
        return ranks.Count == 0 || otherRanks.Count == 0 ? otherRanks.Count.CompareTo(ranks.Count) : ranks.Count.CompareTo(otherRanks.Count);
    }

    private sealed class Totals
    {
        public Totals(Guid clubId) { ClubId = clubId; PerEvent = new Dictionary<Guid, decimal>(); Ranks = new List<int>(); }
        public Guid ClubId { get; }
        public decimal Total { get; set; }
        public Dictionary<Guid, decimal> PerEvent { get; }
        public List<int> Ranks { get; }
        public void Add(Guid eventId, decimal points, int rank)
        {
            PerEvent[eventId] = PerEvent.GetValueOrDefault(eventId) + points;
            Total += points;
            Ranks.Add(rank);
        }
    }
}
