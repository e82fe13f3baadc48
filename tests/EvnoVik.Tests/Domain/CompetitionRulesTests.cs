/*
 * Checks the rules that domain entities keep for themselves, each throwing DomainException when a
 * rule is broken. This covers competition states, athletes and distinct-person pairs, clubs,
 * cards, event settings, rounds, screens and TV state, implement checks, wind rules, round rest
 * times and duration estimates. Each test builds its entities in memory and calls their methods
 * directly, with no server.
 */
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Clubs;
using EvnoVik.Domain.Common;
using EvnoVik.Domain.Competitions;
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results;
using EvnoVik.Domain.Results.Combined;

namespace EvnoVik.Tests.Domain;

public class CompetitionRulesTests
{
    [Fact]
    public void Competition_goes_through_its_states_in_order_and_an_archived_one_is_frozen()
    {
        var competition = new Competition(Guid.NewGuid(), "Meet", new DateOnly(2025, 6, 1), new DateOnly(2025, 6, 1));
        // A competition in preparation cannot start without first becoming ready, and validation
        // errors block becoming ready.
        Assert.Throws<DomainException>(competition.Start);
        competition.SetValidationState(ValidationState.Errors);
        Assert.Throws<DomainException>(competition.MarkReady);
        // Warnings, unlike errors, still allow the competition to be marked ready.
        competition.SetValidationState(ValidationState.Warnings);

        var seen = new List<CompetitionState>();
        // The states go back from running to preparation and from finished to running. After
        // Archive the competition is final.
        foreach (var step in new Action[] { competition.MarkReady, competition.Start, competition.BackToPreparation, competition.MarkReady,
                     competition.Start, competition.Finish, competition.Reopen, competition.Finish, competition.Archive })
        {
            step();
            seen.Add(competition.State);
        }

        Assert.Equal([CompetitionState.Ready, CompetitionState.Running, CompetitionState.Preparation, CompetitionState.Ready,
            CompetitionState.Running, CompetitionState.Finished, CompetitionState.Running, CompetitionState.Finished,
            CompetitionState.Archived], seen);
        // An archived competition refuses both an update and a new validation state.
        Assert.Throws<DomainException>(() => competition.Update("Meet 2", competition.StartDate, competition.EndDate));
        Assert.Throws<DomainException>(() => competition.SetValidationState(ValidationState.Valid));
    }

    [Fact]
    public void Athlete_and_NotTheSamePerson_keep_their_own_rules()
    {
        var athlete = new Athlete(Guid.NewGuid(), " Mari ", " Maasikas ", Sex.Female);
        // The nationality is trimmed and upper-cased, " ee " to "EE".
        athlete.Update("Mari", "Mets", Sex.Female, " ee ");
        // The sport class is upper-cased and its parts joined with "/", "t35; f35" to "T35/F35".
        athlete.SetSportClass("t35; f35");
        Assert.Equal(("Mets", "EE", "T35/F35"), (athlete.LastName, athlete.Nationality, athlete.SportClass));
        // A birth date two days in the future is refused.
        Assert.Throws<DomainException>(() => athlete.SetDateOfBirth(DateOnly.FromDateTime(DateTime.UtcNow).AddDays(2)));
        var team = Athlete.Team(Guid.NewGuid(), " Tartu ", Sex.Mixed);
        // A team keeps the trimmed name as its first name and an empty last name.
        Assert.Equal(("Tartu", "", true), (team.FirstName, team.LastName, team.IsTeam));

        Guid low = new("00000000-0000-0000-0000-000000000001"), high = new("00000000-0000-0000-0000-000000000002");
        // The pair is stored with the lower id first, whatever order it is given in. Key orders
        // the two ids the same way, so either order finds one pair.
        var pair = new NotTheSamePerson(Guid.NewGuid(), high, low);
        Assert.Equal((low, high), (pair.FirstAthleteId, pair.SecondAthleteId));
        Assert.Equal((low, high), NotTheSamePerson.Key(high, low));
        // An athlete paired with themselves is refused.
        Assert.Throws<DomainException>(() => new NotTheSamePerson(Guid.NewGuid(), low, low));
    }

    [Fact]
    public void Club_guesses_a_school_from_its_name_and_a_rename_clears_the_manual_flag()
    {
        // The club type is guessed from the name: the first name is taken for a school and the
        // second is not.
        Assert.True(new Club(Guid.NewGuid(), "TG", "Tartu Gümnaasium").IsSchool);
        Assert.False(new Club(Guid.NewGuid(), "KSK", "Keskkooli Spordiklubi").IsSchool);
        var club = new Club(Guid.NewGuid(), " TSK ", " Tartu SK ", " ");
        club.Rename("Tartu Spordiklubi", manual: true);
        // A later rename without manual clears the manual flag the earlier rename set.
        club.Rename("Tartu SK");
        // Code and name are trimmed, and the blank external id becomes null.
        Assert.Equal(("TSK", "Tartu SK", false, null), (club.Code, club.Name, club.NameIsManual, (string?)club.ExternalId));
        Assert.Throws<DomainException>(() => club.Rename(" "));
    }

    [Fact]
    public void CompetitionAthlete_is_excluded_by_two_yellow_cards_in_the_heat_of_the_second()
    {
        Guid first = Guid.NewGuid(), second = Guid.NewGuid();
        var entry = new CompetitionAthlete(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), " 12 ");
        // Each yellow card records the heat it was given in.
        entry.AddYellowCard("late", first);
        Assert.False(entry.IsExcluded);
        entry.AddYellowCard(" lane ", second);
        entry.GiveRedCard(null, Guid.NewGuid());
        // The exclusion stays tied to the heat of the second yellow even after a red card in
        // another heat. The card notes are trimmed and joined with "; ".
        Assert.Equal(("12", true, second, "late; lane"), (entry.Bib, entry.IsExcluded, entry.ExcludedInHeatId, entry.YellowCardNote));
        // A note over 200 characters is refused and adds no card, so the count stays 2.
        Assert.Throws<DomainException>(() => entry.AddYellowCard(new string('x', 201)));
        Assert.Equal(2, entry.YellowCards);
        // Clearing the yellow cards also lifts the exclusion here, despite the red card.
        entry.ClearYellowCards();
        Assert.False(entry.IsExcluded);
    }

    [Fact]
    public void CompetitionEvent_keeps_its_rules_scoring_wind_and_splits()
    {
        var ev = new CompetitionEvent(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), " 100 m ", Sex.Male, 8);
        ev.SetScoring(1, CombinedPresets.Find("decathlon")!.Parts[0].Formula);
        Assert.Equal(1096, ev.Formula!.Points(10.00, true));
        // Scoring needs a formula, so this call is refused.
        Assert.Throws<DomainException>(() => ev.SetScoring(0, null));
        // These attempt rules are refused, while the field default is accepted.
        Assert.Throws<DomainException>(() => ev.SetAttemptRules(new AttemptRules(6, 8, true, 6, false)));
        ev.SetAttemptRules(AttemptRules.FieldDefault);
        Assert.Equal(AttemptRules.FieldDefault, ev.AttemptRules);
        ev.SetSplits([400, 200, 400]);
        ev.SetAgeClass("B");
        ev.Schedule(null, new TimeOnly(12, 0));
        // The splits are sorted and the repeated 400 dropped, giving 200 then 400.
        Assert.Equal([200, 400], ev.Splits);
        // The class "B" is stored as "U16". A time with no day leaves the event unscheduled.
        Assert.Equal(("U16", null), (ev.AgeClass, ev.ScheduledTime));
        // An event cannot be its own parent.
        Assert.Throws<DomainException>(() => ev.SetParent(ev.Id));

        var sprint = new EventDefinition(Guid.NewGuid(), "100", "100 m", DisciplineType.Track, 100, true);
        // Outdoors the 100 m is measured for wind by default. The override set to false turns that
        // off.
        Assert.True(WindPolicy.IsMeasured(ev.WindOverride, sprint, indoor: false));
        ev.SetWindOverride(false);
        Assert.False(WindPolicy.IsMeasured(ev.WindOverride, sprint, indoor: false));
    }

    [Fact]
    public void Round_checks_its_number_name_and_qualification_rules()
    {
        // Round number 0 is refused.
        Assert.Throws<DomainException>(() => new Round(Guid.NewGuid(), Guid.NewGuid(), 0, RoundType.Heats, "Heats"));
        var round = new Round(Guid.NewGuid(), Guid.NewGuid(), 1, RoundType.Heats, "Heats");
        round.SetQualificationRules(new QualificationRules(2, 2, null));
        Assert.Throws<DomainException>(() => round.SetQualificationRules(new QualificationRules(-1, 0, null)));
        // Redefining the type and name keeps the qualification rules and trims the name.
        round.Redefine(RoundType.Final, " Final ");
        Assert.Equal((new QualificationRules(2, 2, null), RoundType.Final, "Final"), (round.QualificationRules, round.Type, round.Name));
    }

    [Fact]
    public void CompetitionScreen_cleans_its_name_and_refuses_a_mode_without_its_target_and_TeleState_keeps_utc()
    {
        // The name is lower-cased and keeps only letters and digits. A name of punctuation alone
        // is refused.
        Assert.Equal("tablo1", CompetitionScreen.CleanName(" Tablo 1! "));
        Assert.Throws<DomainException>(() => CompetitionScreen.CleanName("!!"));
        var screen = new CompetitionScreen(Guid.NewGuid(), Guid.NewGuid(), "led");
        // Each mode that shows a target is refused when the target is missing.
        foreach (var mode in new[] { ScreenMode.Event, ScreenMode.Summary, ScreenMode.Heat, ScreenMode.Combined, ScreenMode.Team })
            Assert.Throws<DomainException>(() => screen.Show(mode, null, null, 1, null, null, null));
        // Heat mode with an event and round but no heat is refused as well.
        Assert.Throws<DomainException>(() => screen.Show(ScreenMode.Heat, Guid.NewGuid(), 1, null, null, null, null));
        // In text mode the round and heat given are dropped and the text is trimmed.
        screen.Show(ScreenMode.Text, null, 0, 2, " Tere ", 10, null);
        Assert.Equal((ScreenMode.Text, null, null, "Tere"), (screen.Mode, screen.Round, screen.Heat, screen.Text));

        var tele = new TeleState(Guid.NewGuid(), Guid.NewGuid(), "tv");
        // 15:00 at +3 hours is stored as 12:00 at offset zero.
        tele.Set("start", true, true, new DateTimeOffset(2025, 6, 1, 15, 0, 0, TimeSpan.FromHours(3)), null, "+0.8");
        Assert.Equal(new DateTimeOffset(2025, 6, 1, 12, 0, 0, TimeSpan.Zero), tele.ClockStartedAt);
        Assert.Equal(TimeSpan.Zero, tele.ClockStartedAt!.Value.Offset);
    }

    [Fact]
    public void ImplementCheck_decisions_and_EkjlImplements_weights_by_sex_and_class()
    {
        var now = DateTimeOffset.UtcNow;
        var check = new ImplementCheck(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), null, 1, " shot ", null!, now);
        // A rejection needs a note that is not blank, and an approval needs a weight above zero.
        Assert.Throws<DomainException>(() => check.Decide(ImplementStatus.Rejected, 7260, " ", null, now));
        Assert.Throws<DomainException>(() => check.Decide(ImplementStatus.Approved, 0, null, null, now));
        check.Decide(ImplementStatus.Approved, 7260, " ok ", " Jaan ", now);
        // Note and checker are trimmed.
        Assert.Equal((ImplementStatus.Approved, 7260, "ok", "Jaan", now), (check.Status, check.WeightGrams, check.Note, check.CheckedBy, check.CheckedAt));
        // Going back to submitted clears the check time.
        check.Decide(ImplementStatus.Submitted, null, null, null, now);
        Assert.Null(check.CheckedAt);

        // The implement depends on sex, class and event code. The code is trimmed and its case
        // ignored.
        Assert.Equal("5 kg", EkjlImplements.For(Sex.Male, "U18", "SP"));
        Assert.Equal("500 g", EkjlImplements.For(Sex.Female, "A", "jt"));
        Assert.Equal("106,7 cm, 13,72 m / 9,14 m", EkjlImplements.For(Sex.Male, null, " 110h "));
        // A masters class or a mixed sex gives no implement.
        Assert.Null(EkjlImplements.For(Sex.Male, "M35", "SP"));
        Assert.Null(EkjlImplements.For(Sex.Mixed, null, "SP"));
    }

    [Fact]
    public void Wind_is_read_up_to_a_tenth_and_aided_above_two_and_the_schedule_rests_and_durations_follow_the_discipline()
    {
        // Wind rounds up to a tenth: 2.01 to 2.1, and −0.43 to −0.4 since rounding up moves toward
        // zero for negatives. A null wind stays null.
        Assert.Equal((2.1m, -0.4m, null), (WindReading.Round(2.01m), WindReading.Round(-0.43m), WindReading.Round(null)));
        // Only wind strictly over 2.0 counts as aided. 2.0 itself is legal.
        Assert.Equal((false, true, false), (WindPolicy.IsWindAided(2.0m), WindPolicy.IsWindAided(2.1m), WindPolicy.IsWindAided(null)));
        var sprint = new EventDefinition(Guid.NewGuid(), "100", "100 m", DisciplineType.Track, 100, true);
        var lap = new EventDefinition(Guid.NewGuid(), "400", "400 m", DisciplineType.Track, 400, false);
        // No wind is measured indoors, for the 400 m event defined here, or with no override when
        // the competition does not measure.
        Assert.Equal((false, false, false), (WindPolicy.IsMeasured(true, sprint, indoor: true), WindPolicy.IsMeasured(true, lap, false),
            WindPolicy.IsMeasured(null, sprint, false, competitionMeasures: false)));

        // The rest between rounds grows with distance: 45 minutes at 200 m and 90 at 800 m. At
        // 1500 m it is TimeSpan.MaxValue. A throw gets null.
        Assert.Equal(TimeSpan.FromMinutes(45), ScheduleRules.BetweenRounds(DisciplineType.Track, 200));
        Assert.Equal(TimeSpan.FromMinutes(90), ScheduleRules.BetweenRounds(DisciplineType.Track, 800));
        Assert.Equal(TimeSpan.MaxValue, ScheduleRules.BetweenRounds(DisciplineType.Track, 1500));
        Assert.Null(ScheduleRules.BetweenRounds(DisciplineType.Throw, null));

        // A track event of 20 athletes with the value 300 is estimated at 12 minutes.
        Assert.Equal(TimeSpan.FromMinutes(12), EventDuration.Estimate(DisciplineType.Track, 20, 300));
        // Twelve throwers take 30 minutes, and a combined-event throw of five takes 20.
        Assert.Equal(TimeSpan.FromMinutes(30), EventDuration.Estimate(DisciplineType.Throw, 12));
        Assert.Equal(TimeSpan.FromMinutes(20), EventDuration.Estimate(DisciplineType.Throw, 5, combinedPart: true));
        Assert.Equal(TimeSpan.FromMinutes(40), EventDuration.Estimate(DisciplineType.VerticalJump, 10));
        // With these attempt rules the same twelve throwers are estimated at 24 minutes, not 30.
        Assert.Equal(TimeSpan.FromMinutes(24), EventDuration.Estimate(DisciplineType.Throw, 12, attempts: new AttemptRules(6, 4, true, 3, false)));
    }
}
