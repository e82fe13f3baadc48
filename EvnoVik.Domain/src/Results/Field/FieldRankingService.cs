using EvnoVik.Domain.Athletes;

namespace EvnoVik.Domain.Results.Field;

/// <summary>
/// Places athletes in a field competition by comparing their valid distances.
/// </summary>
/// <remarks>
/// Best-first order: each athlete's valid distances are compared from best
/// downwards, and the first difference decides. If one list matches the start
/// of the other, the athlete with more valid distances places higher. Athletes
/// whose lists are identical share the same place. Athletes who cannot be
/// ranked are listed without a place.
/// </remarks>
public sealed class FieldRankingService
{
    public IReadOnlyList<FieldRankingResult> Rank(IReadOnlyList<FieldRankingInput> athletes)
    {
        var orderedBestFirst = athletes.Where(x => CanBeRanked(x.ParticipationStatus) && !x.OutOfCompetition && x.ValidDistancesCentimetres.Count > 0).Select(x => new { x.HeatAthleteId, Distances = x.ValidDistancesCentimetres.OrderByDescending(d => d).ToList() }).ToList();
        // Arguments are swapped so the sort runs descending, best athlete first.
        orderedBestFirst.Sort((a, b) => CompareBestFirst(b.Distances, a.Distances));
        var placed = new List<FieldRankingResult>();
        // Tied athletes copy the previous rank, so the next distinct athlete takes its position
        // number: ranks run 1, 1, 3.
        for (var i = 0; i < orderedBestFirst.Count; i++) { var sameAsPrevious = i > 0 && CompareBestFirst(orderedBestFirst[i].Distances, orderedBestFirst[i - 1].Distances) == 0; var place = sameAsPrevious ? placed[i - 1].Rank!.Value : i + 1; placed.Add(new(orderedBestFirst[i].HeatAthleteId, place, orderedBestFirst[i].Distances[0])); }
        var rankedIds = orderedBestFirst.Select(x => x.HeatAthleteId).ToHashSet();
        // Everyone filtered out above is appended after the placed athletes, with no rank and no
        // best distance.
        foreach (var a in athletes.Where(x => !rankedIds.Contains(x.HeatAthleteId)))
            placed.Add(new(a.HeatAthleteId, null, null));
        return placed;
    }
    private static bool CanBeRanked(ParticipationStatus status) => status is ParticipationStatus.Active or ParticipationStatus.Retired;

    private static int CompareBestFirst(IReadOnlyList<int> a, IReadOnlyList<int> b)
    {
        var limit = Math.Min(a.Count, b.Count);
        for (var i = 0; i < limit; i++)
            if (a[i] != b[i]) return a[i].CompareTo(b[i]);
        // When one list is a prefix of the other, the longer list compares greater.
        return a.Count.CompareTo(b.Count);
    }
}
