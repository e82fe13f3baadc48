/*
 * Checks that ranking a heat orders athletes by time, gives tied times one rank and leaves a
 * non-starter without a rank.
 */
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Results.Track;

namespace EvnoVik.Tests.Domain;

public class TrackRankingTests
{
    [Fact]
    public void RankHeat_shares_a_tie_skips_the_next_rank_and_leaves_a_non_starter_unranked()
    {
        Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid(), dns = Guid.NewGuid();

        // The entries are out of order, so the ranks must come from sorting by time.
        var ranks = new TrackRankingService().RankHeat(
        [
            new(c, 10_600, null),
            new(a, 10_530, null),
            new(dns, 0, null, ParticipationStatus.Dns),
            new(b, 10_530, null),
        ]).ToDictionary(r => r.HeatAthleteId, r => r.Rank);

        // The two 10 530 ms times share rank 1, so 10 600 gets rank 3, and the non-starter gets
        // null.
        Assert.Equal(1, ranks[a]);
        Assert.Equal(1, ranks[b]);
        Assert.Equal(3, ranks[c]);
        Assert.Null(ranks[dns]);
    }
}
