/*
 * Turns a heat's track results into ranks and writes them back onto the heat athletes. Each result
 * is matched to its heat athlete by id to build a ranking input that carries that athlete's
 * participation status and out-of-competition flag. TrackRankingService ranks the inputs, and
 * every heat athlete then has its rank either set or cleared.
 */
using EvnoVik.Domain.Events;

namespace EvnoVik.Domain.Results.Track;

public sealed class TrackResultService
{
    private readonly TrackRankingService _rankingService;

    public TrackResultService() => _rankingService = new TrackRankingService();

    public void ApplyHeatRanking(
        IReadOnlyList<HeatAthlete> heatAthletes,
        IReadOnlyList<TrackResult> results)
    {
        if (heatAthletes.Count == 0)
        {
            throw new ArgumentException("At least one heat athlete is required.", nameof(heatAthletes));
        }

        if (results.Count == 0)
        {
            throw new ArgumentException("At least one track result is required.", nameof(results));
        }

        var inputs = results.Select(result =>
        {
            // SingleOrDefault throws if two heat athletes share an id, and a result with no
            // matching athlete throws just below.
            var participant = heatAthletes.SingleOrDefault(x => x.Id == result.HeatAthleteId);
            if (participant is null)
            {
                throw new InvalidOperationException($"Heat athlete {result.HeatAthleteId} was not found.");
            }

            return new TrackRankingInput(
                result.HeatAthleteId,
                result.DisplayTimeMilliseconds,
                result.FinishOrder,
                participant.ParticipationStatus,
                participant.OutOfCompetition,
                result.RawTimeMicroseconds);
        }).ToList();

        var ranks = _rankingService
            .RankHeat(inputs)
            .ToDictionary(x => x.HeatAthleteId, x => x.Rank);

        // Athletes with no result, or with a null rank, get their rank cleared, so a rank from an
        // earlier run is not kept.
        foreach (var participant in heatAthletes)
        {
            if (ranks.TryGetValue(participant.Id, out var rank) && rank.HasValue)
            {
                participant.SetRank(rank.Value);
            }
            else
            {
                participant.ClearRank();
            }
        }
    }
}
