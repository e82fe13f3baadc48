/*
 * Checks the rules for track timing, race-walk penalties and cards, bar raises in vertical jumps,
 * and the bar ladders that competition rules prescribe. Times are whole milliseconds and bar
 * heights are whole centimetres.
 */
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Common;
using EvnoVik.Domain.Competitions;
using EvnoVik.Domain.Results.Track;
using EvnoVik.Domain.Results.Vertical;

namespace EvnoVik.Tests.Domain;

public class TimesAndBarsTests
{
    [Fact]
    public void TrackTimeRounding_takes_the_precision_from_hand_timing_distance_and_road_and_rounds_up()
    {
        // With automatic timing, 10 000 m is still timed to hundredths, while 20 000 m is timed to
        // tenths.
        Assert.Equal(TimePrecision.Hundredths, TrackTimeRounding.PrecisionFor(false, 10_000));
        Assert.Equal(TimePrecision.Tenths, TrackTimeRounding.PrecisionFor(false, 20_000));
        // Rounding always goes up to the next hundredth: 10 231 ms becomes 10 240, and an exact 10
        // 230 stays.
        Assert.Equal(10_240, TrackTimeRounding.RoundUpMilliseconds(10_231));
        Assert.Equal(10_230, TrackTimeRounding.RoundUpMilliseconds(10_230));
        // Hand timing rounds up to the tenth (10 231 to 10 300), and a race outside the stadium
        // rounds up to the whole second (3 600 001 to 3 601 000).
        Assert.Equal(10_300, TrackTimeRounding.RoundUpMilliseconds(10_231, handTimed: true));
        Assert.Equal(3_601_000, TrackTimeRounding.RoundUpMilliseconds(3_600_001, outsideStadium: true));
    }

    [Fact]
    public void WalkRules_give_the_penalty_time_and_spot_a_walk_and_WalkCard_takes_only_a_judge_and_a_reason()
    {
        // The penalty time grows with the race distance in metres: 30 s when the distance is
        // unknown, 2 min at 20 000 m and 5 min at 50 000 m.
        Assert.Equal(TimeSpan.FromSeconds(30), WalkRules.PenaltyTime(null));
        Assert.Equal(TimeSpan.FromMinutes(2), WalkRules.PenaltyTime(20_000));
        Assert.Equal(TimeSpan.FromMinutes(5), WalkRules.PenaltyTime(50_000));
        // A race counts as a walk through a code ending in "W" or through the Estonian word for
        // walking in its name.
        Assert.True(WalkRules.IsWalk("10000W", null));
        Assert.True(WalkRules.IsWalk("X", "20 km käimine"));
        Assert.False(WalkRules.IsWalk("100", "100 m"));

        Assert.Equal("<", new WalkCard(Guid.NewGuid(), Guid.NewGuid(), 9, WalkRules.BentKnee, DateTimeOffset.UtcNow).Reason);
        // Both of these cards are refused, one with reason "~" and one with reason "x".
        Assert.Throws<DomainException>(() => new WalkCard(Guid.NewGuid(), Guid.NewGuid(), 10, "~", DateTimeOffset.UtcNow));
        Assert.Throws<DomainException>(() => new WalkCard(Guid.NewGuid(), Guid.NewGuid(), 1, "x", DateTimeOffset.UtcNow));
    }

    [Fact]
    public void BarRaise_refuses_a_short_step_and_a_growing_raise_in_a_schedule()
    {
        // The minimum step can come from the Estonian event name alone, so pole vault gives 5 cm
        // even with an unknown code.
        Assert.Equal(5, BarRaise.MinimumStep("X", "Teivashüpe"));
        Assert.Equal(2, BarRaise.MinimumStep("HJ"));
        // A 1 cm raise from 200 is below the 2 cm minimum; raising 205 to 211 adds 6 cm after a 5
        // cm raise, so the raise grows and is refused.
        Assert.NotNull(BarRaise.Check([200], 201, 2));
        Assert.NotNull(BarRaise.Check([200, 205], 211, 2));
        // From 205 to 210 is 5 cm, no more than the last raise of 5 cm, so it passes.
        Assert.Null(BarRaise.Check([205, 200, 205], 210, 2));
        Assert.Null(BarRaise.CheckSchedule([200, 205, 208, 210], 2));
        // In this schedule the raises go 2 then 3 cm, so the raise grows and the schedule is
        // refused.
        Assert.NotNull(BarRaise.CheckSchedule([200, 202, 205], 2));
    }

    [Fact]
    public void CombinedBar_keeps_a_steady_step_of_three_or_ten()
    {
        Assert.Equal(10, CombinedBar.StepCentimetres("PV"));
        Assert.Equal(3, CombinedBar.StepCentimetres("HJ"));
        // Combined events keep one fixed step: 153 to 157 breaks the 3 cm step.
        Assert.Null(CombinedBar.CheckSchedule([150, 153, 156], 3));
        Assert.NotNull(CombinedBar.CheckSchedule([150, 153, 157], 3));
        // A height must lie on the ladder from the start height: 159 = 150 + 3 × 3 passes, 158
        // does not, and 140, below the start, is not checked.
        Assert.Null(CombinedBar.CheckHeight(159, 150, 3));
        Assert.NotNull(CombinedBar.CheckHeight(158, 150, 3));
        Assert.Null(CombinedBar.CheckHeight(140, 150, 3));
    }

    [Fact]
    public void RuleBarHeights_expand_the_ladder_of_the_rules_sex_and_class()
    {
        var men = RuleBarHeights.For(CompetitionRules.EstonianChampionships, Sex.Male, null, false)!;
        // The ladder is 190, 195, 200 and then steps of 3 up to 260: that is 2 + 21 = 23 heights.
        Assert.Equal([190, 195, 200, 203, 206, 209], men.Take(6));
        Assert.Equal(260, men[^1]);
        Assert.Equal(23, men.Count);

        var vault = RuleBarHeights.For(CompetitionRules.EstonianCup, Sex.Female, " u18", true)!;
        Assert.Equal([235, 250, 265, 275, 285], vault.Take(5));
        Assert.Equal([335, 345, 350, 355], vault.Skip(9).Take(4));
        Assert.Equal(620, vault[^1]);

        // Where the rules set no ladder for a class, or there are no rules, the result is null.
        Assert.Null(RuleBarHeights.For(CompetitionRules.EstonianCup, Sex.Male, "U16", false));
        Assert.Null(RuleBarHeights.For(CompetitionRules.None, Sex.Male, null, false));
        // Expand lists single heights, "+10..170" steps by 10 up to 170, and a final "+5" keeps
        // stepping by 5 up to the given top of 180.
        Assert.Equal([145, 150, 160, 170, 175, 180], RuleBarHeights.Expand("145 150 +10..170 +5", 180));
    }
}
