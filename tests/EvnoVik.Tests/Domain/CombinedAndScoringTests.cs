/*
 * Checks the scoring parts of the domain. CombinedPresets picks and scores combined events.
 * CombinedStandingsService ranks the total points. CombinedTable holds an own points table.
 * WaScoringTables gives points for a mark. TeamRankingService turns places into club points by a
 * ranking's rules.
 */
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Common;
using EvnoVik.Domain.Competitions;
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results;
using EvnoVik.Domain.Results.Combined;
using EvnoVik.Domain.Results.Teams;

namespace EvnoVik.Tests.Domain;

public class CombinedAndScoringTests
{
    [Fact]
    public void CombinedPresets_score_a_decathlon_100m_and_long_jump_by_their_formulas()
    {
        // The code is trimmed and matched without regard to case. The age class "C" picks a
        // different preset for the same code.
        Assert.Equal("decathlon", CombinedPresets.DefaultFor(" mdec ", Sex.Male, false));
        Assert.Equal("ee-u14-boys", CombinedPresets.DefaultFor("DEC", Sex.Male, false, "C"));
        Assert.Equal("heptathlon-indoor", CombinedPresets.DefaultFor("HEP", Sex.Female, true));
        Assert.Equal("110H", CombinedPresets.KindOf(DisciplineType.Track, 110, "110H", "110m hurdles"));

        var parts = CombinedPresets.Find("Decathlon")!.Parts;
        // 10.00 s in the decathlon 100 m scores 1096 points.
        Assert.Equal(1096, parts[0].Formula.Points(10.00, isTrack: true));
        // In the long jump 7.80 m scores 1010 points.
        Assert.Equal(1010, parts[1].Formula.Points(7.80, isTrack: false));
        // A time past the formula's limit scores 0 instead of failing.
        Assert.Equal(0, parts[0].Formula.Points(18.50, isTrack: true));
    }

    [Fact]
    public void CombinedStandingsService_shares_a_tie_and_puts_out_of_competition_then_disqualified_last()
    {
        Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid(), outside = Guid.NewGuid(), dq = Guid.NewGuid();
        static CombinedAthleteInput Athlete(Guid key, bool outside, bool dq, params int?[] points) =>
            new(key, outside, dq, points.Select((p, i) => new CombinedPartScore(i, p, null)).ToList());
        IReadOnlyList<CombinedAthleteInput> athletes =
        [
            Athlete(a, false, false, 500, 400), Athlete(b, false, false, 600, 300), Athlete(c, false, false, 700, null),
            Athlete(outside, true, false, 900, 900), Athlete(dq, false, true, 800, 800),
        ];

        // Missing part points count as nothing: c's total is 700.
        var standings = new CombinedStandingsService().Rank(athletes);
        var byKey = standings.ToDictionary(s => s.Key);
        // a has 500 + 400 and b has 600 + 300, both 900, so both rank 1 with the tie marked as not
        // decided.
        Assert.Equal((1, 900, true), (byKey[a].Rank!.Value, byKey[a].Total, byKey[a].TieNotDecided));
        Assert.Equal((1, true), (byKey[b].Rank!.Value, byKey[b].TieNotDecided));
        Assert.Equal((3, false), (byKey[c].Rank!.Value, byKey[c].TieNotDecided));
        // Out of competition comes after the ranked athletes, and disqualified comes last,
        // whatever their points.
        Assert.Equal([outside, dq], standings.Skip(3).Select(s => s.Key));
        Assert.Equal((null, 0, true), (byKey[dq].Rank, byKey[dq].Total, byKey[dq].Disqualified));

        // Counting only the first part, the order is c 700, b 600, a 500.
        Assert.Equal([c, b, a], new CombinedStandingsService().Rank(athletes, onlyFirstParts: 1).Take(3).Select(s => s.Key));
    }

    [Fact]
    public void CombinedTable_keeps_its_events_as_json_and_refuses_a_bad_set_whole()
    {
        var table = new CombinedTable(Guid.NewGuid(), " M-Dec ");
        // The table key and the event code are trimmed and cased, " M-Dec " to "m-dec" and " lj "
        // to "LJ".
        table.Set("Own", Sex.Male, 1, [new(" lj ", new ScoreFormula(0.14354, 220, 1.4, 100))]);

        var part = Assert.Single(table.ToPreset().Parts);
        // With the 7.80 m mark taken as 780, 0.14354 × (780 − 220)^1.4 ≈ 1010, as in the decathlon
        // preset.
        Assert.Equal(("m-dec", "LJ", 1010, 1), (table.Key, part.EventCode, part.Formula.Points(7.80, false), table.ToPreset().FirstDay));
        // A mixed sex, or a zero first factor in the next line, refuses the whole set. The table
        // keeps its earlier name and events.
        Assert.Throws<DomainException>(() => table.Set("Other", Sex.Mixed, 0, [new("LJ", new ScoreFormula(1, 1, 1))]));
        Assert.Throws<DomainException>(() => table.Set("Other", Sex.Male, 0, [new("LJ", new ScoreFormula(0, 1, 1))]));
        Assert.Equal("Own", table.Name);
    }

    [Fact]
    public void WaScoringTables_key_an_event_and_give_the_points_of_the_row_a_mark_reaches()
    {
        // The last flag picks the short-track key "200m sh". A throw named with an implement
        // weight, or for an age class, gets no key.
        Assert.Equal("100m", WaScoringTables.KeyOf(DisciplineType.Track, 100, "100", "100 m", false, Sex.Male, false));
        Assert.Equal("200m sh", WaScoringTables.KeyOf(DisciplineType.Track, 200, "200", "200 m", false, Sex.Female, true));
        Assert.Null(WaScoringTables.KeyOf(DisciplineType.Throw, null, "SP", "Kuulitõuge 5 kg", false, Sex.Male, false));
        Assert.Null(WaScoringTables.KeyOf(DisciplineType.Throw, null, "SP", "Kuulitõuge", false, Sex.Female, false, "U18"));

        // A mark gets the points of the row it reaches. 10.005 s misses the 10.00 row and gets
        // 1202 instead of 1206.
        Assert.Equal(1206, WaScoringTables.Points("100m", Sex.Male, 10.00));
        Assert.Equal(1202, WaScoringTables.Points("100m", Sex.Male, 10.005));
        // 6.995 m misses the 7.00 m row the same way.
        Assert.Equal(1215, WaScoringTables.Points("LJ", Sex.Female, 6.995));
        Assert.Equal(0, WaScoringTables.Points("100m", Sex.Male, 20.0));
        // A zero mark or a mixed sex gives null, while a mark slower than every row gives 0.
        Assert.Null(WaScoringTables.Points("100m", Sex.Male, 0));
        Assert.Null(WaScoringTables.Points("100m", Sex.Mixed, 10.00));
    }

    [Fact]
    public void TeamRankingService_scores_places_by_the_rankings_rules_with_best_per_club_and_shared_places()
    {
        Guid a = Guid.NewGuid(), b = Guid.NewGuid(), c = Guid.NewGuid();
        // The points string "9; 7 6" gives places 1, 2 and 3 the points 9, 7 and 6. Semicolon and
        // space both separate them.
        var ranking = new TeamRanking(Guid.NewGuid(), Guid.NewGuid(), "Clubs", TeamRankingType.ByPlace, 1, 1, "9; 7 6");
        // Club a has places 1 and 2, b and c share place 2, and b's entry without a place scores
        // nothing.
        var ev = new TeamEventInput(Guid.NewGuid(), [new(a, 1, 0), new(a, 2, 0), new(b, 2, 0), new(c, 2, 0), new(b, null, 0)]);

        var scores = new TeamRankingService().Calculate(ranking.Rules, [ev]);

        // With one counted result per club, a scores 9 for first. b and c each get the full 7 for
        // the shared place, not an average of 7 and 6.
        Assert.Equal([(a, 1, 9m), (b, 2, 7m), (c, 2, 7m)],
            scores.Select(s => (s.ClubId, s.Rank, s.Total)).OrderBy(s => s.Rank).ThenBy(s => s.ClubId == c));
        // Updating with an empty points string is refused.
        Assert.Throws<DomainException>(() => ranking.Update("Clubs", TeamRankingType.ByPlace, 1, 1, ""));
    }
}
