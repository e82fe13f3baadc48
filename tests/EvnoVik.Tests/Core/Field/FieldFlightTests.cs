/*
 * Drives the field-event flight page model against the shared test server and checks what the page
 * shows after each command. OpenAsync gives every caller its own API client, referee session and
 * FieldHeatViewModel, loads it, and returns the list that collects the page's status messages.
 * Opening the same heat twice therefore gives two desks that only meet through the server, and the
 * closed-flight test depends on that. The other tests enter marks, take them back, confirm a
 * regroup, set statuses and run the attempt clock through the page's commands. Some of them then
 * read the heat back with a second client to see what the server stored.
 */
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Results;

namespace EvnoVik.Tests.Core.Field;

[Collection(ServerCollection.Name)]
public class FieldFlightTests(ServerFixture server)
{
    /// <summary>A flight's page as the results app opens it: signed in as the referee, with a status line.</summary>
    internal static async Task<(FieldHeatViewModel Flight, List<string> Said)> OpenAsync(ServerFixture server, Guid heat,
        DisciplineType discipline = DisciplineType.HorizontalJump)
    {
        // Each call gets a fresh HTTP client from the fixture, so two pages on one heat share no
        // client state.
        var api = new EvnoVikApiClient(server.NewHttp());
        var session = await api.LoginAsync("referee", "pw-referee");
        var said = new List<string>();
        // said.Add is the page's message sink, so every message the page reports lands in the
        // returned list, in order.
        var flight = new FieldHeatViewModel(api, heat, "Final", said.Add, session) { Discipline = discipline, EventName = "Final" };
        // No command works on an unloaded page, because LoadAsync is what fills Rows, Selected and
        // the plan from the server.
        await flight.LoadAsync();
        return (flight, said);
    }

    [Fact]
    public async Task Marks_fouls_and_passes_go_to_the_athlete_up_and_the_reload_shows_best_rank_and_plan()
    {
        var (flight, _) = await OpenAsync(server, Seed.LongJumpHeat);
        // At load the selected row is the athlete up, and this test follows that row through every
        // later step.
        var first = flight.Selected!;
        Assert.True(first.IsNextUp);

        // A mark the entry cannot read stays in the line, with the row's own message: nothing was sent.
        flight.EntryText = "7.3.5";
        // "7.3.5" has two decimal points, so the page refuses it locally with EntryError and never
        // saves an attempt, as the zero count shows.
        await flight.EntryCommand.ExecuteAsync();
        Assert.Equal(Loc.F("Enter a mark like {0} (metres).", flight.MarkExample), flight.EntryError);
        Assert.Equal(0, first.AttemptCount);

        (flight.EntryText, flight.EntryWindText) = ("7.35", "+1.2");
        // As the only valid mark in the flight so far, 7.35 becomes the best mark, ranks 1 and
        // fills the first round's cell.
        await flight.EntryCommand.ExecuteAsync();
        Assert.Equal(("7.35", "1", "7.35"), (first.BestText, first.RankText, first.Cells[0]));
        // Saving an attempt moves the selection to the next athlete up, so this must be a
        // different row.
        var second = flight.Selected!;
        Assert.True(second.IsNextUp && second != first);
        Assert.Equal(Loc.F("Round {0} of {1}", 1, 6), flight.PlanText);
        Assert.Equal(Loc.F("Next up: {0} {1}", second.Bib, second.Name), flight.NextUpText);

        // "x" is entered as a foul and "-" as a pass, and each moves the selection on, which is
        // why the third row is read between the two.
        flight.EntryText = "x";
        await flight.EntryCommand.ExecuteAsync();
        var third = flight.Selected!;
        flight.EntryText = "-";
        await flight.EntryCommand.ExecuteAsync();
        // A foul alone gives no valid mark, so the second athlete has no rank yet.
        Assert.Equal(("X", "", "-"), (second.Cells[0], second.RankText, third.Cells[0]));
        // A separate client reads the stored heat, and the wind typed as "+1.2" must come back as
        // 1.2.
        var info = await new EvnoVikApiClient(server.NewHttp()).GetFieldHeatAsync(Seed.LongJumpHeat);
        Assert.Equal(1.2m, info.Athletes.Single(a => a.HeatAthleteId == first.HeatAthleteId).Attempts[0].Wind);

        // The last attempt taken back: the pass is gone and that athlete is up again.
        await third.RemoveLastAttemptCommand.ExecuteAsync();
        // After the take-back the cell is empty and the same athlete is up again.
        Assert.Equal(("", true), (third.Cells[0], third.IsNextUp));
    }

    [Fact]
    public async Task After_the_regroup_attempt_only_the_finalists_go_on_in_reverse_order_once_the_notice_is_confirmed()
    {
        // Three attempts; after the first the best two go on.
        var (flight, _) = await OpenAsync(server, Seed.TripleJumpHeat);
        // Each mark goes to the athlete up at that moment, and three marks finish round one for
        // the three athletes of this heat.
        foreach (var mark in new[] { "14.10", "15.20", "13.50" })
        {
            flight.EntryText = mark;
            await flight.EntryCommand.ExecuteAsync();
        }

        // Once round one is complete the page raises the regroup notice with 1 and 2 filled in.
        Assert.Equal(Loc.F("After round {0} the order has changed: the best {1} go on, in the reverse order of the ranking. Check the new order and confirm.", 1, 2),
            flight.RegroupNotice);
        // Typing stays blocked until the notice is confirmed.
        Assert.False(flight.CanTypeEntry);
        // Rows keep bib order, and TurnText carries the new order. Reverse ranking puts the lower
        // finalist first, so 102 jumps first and 104 second, while 106 with the weakest mark gets
        // no turn.
        Assert.Equal(["102", "104", "106"], flight.Rows.Select(r => r.Bib));
        Assert.Equal(["1", "2", ""], flight.Rows.Select(r => r.TurnText));
        Assert.Equal(Loc.T("Did not advance"), flight.Rows[2].StatusText);
        Assert.Equal("102", flight.Selected!.Bib);

        // Confirming lifts the block on typing.
        await flight.ConfirmRegroupCommand.ExecuteAsync();
        Assert.True(flight.CanTypeEntry);
    }

    [Fact]
    public async Task Statuses_and_out_of_competition_are_set_and_taken_back()
    {
        var (flight, _) = await OpenAsync(server, Seed.LongJumpHeat);
        var row = flight.Rows.Single(r => r.Bib == "107");

        // The reason is set before the status command runs, so it goes with the DNS.
        row.ReasonText = "injured";
        await row.DnsCommand.ExecuteAsync();
        // A DNS row has no turn. Setting it back to Active gives it a turn again.
        Assert.Equal((ParticipationStatus.Dns, ""), (row.Status, row.TurnText));
        await row.ActiveCommand.ExecuteAsync();
        Assert.Equal(ParticipationStatus.Active, row.Status);
        Assert.NotEqual("", row.TurnText);

        // VaCommand toggles out-of-competition, so running it twice returns the row to where it
        // started.
        await row.VaCommand.ExecuteAsync();
        Assert.True(row.IsOutOfCompetition);
        await row.VaCommand.ExecuteAsync();
        Assert.False(row.IsOutOfCompetition);
    }

    [Fact]
    public async Task The_attempt_clock_runs_for_the_athlete_up_turns_warn_then_over_and_stops()
    {
        var (flight, _) = await OpenAsync(server, Seed.LongJumpHeat);
        var clock = flight.Clock;
        // Before starting, the clock's label shows the 1:00 limit.
        Assert.Equal(Loc.F("Start the clock {0}", "1:00"), clock.StartText);

        await clock.StartCommand.ExecuteAsync();
        Assert.True(clock.IsRunning);
        Assert.Equal($"{flight.Selected!.Bib} {flight.Selected.Name}", clock.Who);
        // One second may already have passed before the text is read, so either value is accepted.
        Assert.Contains(clock.Text, new[] { "1:00", "0:59" });

        // The clock state is read from the server, and altered copies are fed to Apply so each
        // display case can be tested without waiting.
        var running = await new EvnoVikApiClient(server.NewHttp()).GetAttemptClockAsync(Seed.LongJumpHeat);
        // With 12.5 seconds left the display reads 0:13 and the state is "warn".
        clock.Apply(running with { Clock = running.Clock with { Remaining = 12.5 } });
        Assert.Equal(("0:13", "warn"), (clock.Text, clock.State));
        // A negative remainder is shown as 0:00 with state "over".
        clock.Apply(running with { Clock = running.Clock with { Remaining = -2 } });
        Assert.Equal(("0:00", "over"), (clock.Text, clock.State));

        await clock.StopCommand.ExecuteAsync();
        // Stopping clears both the running flag and the text.
        Assert.Equal((false, ""), (clock.IsRunning, clock.Text));
    }

    [Fact]
    public async Task A_flight_closed_from_another_desk_refuses_the_clock_with_the_domain_message()
    {
        // Two desks are opened on the same shot put heat, and only the first desk's messages are
        // checked.
        var (desk, said) = await OpenAsync(server, Seed.ShotPutHeat, DisciplineType.Throw);
        var (other, _) = await OpenAsync(server, Seed.ShotPutHeat, DisciplineType.Throw);

        // Closing through one desk does not reload the other, so the first desk still offers its
        // clock.
        await other.CloseCommand.ExecuteAsync();
        Assert.Equal(HeatStatus.Closed, other.Status);
        Assert.Equal(Loc.T("The flight is closed. To correct a result, open it for corrections."), other.EntryHint);

        await desk.Clock.StartCommand.ExecuteAsync();
        // The server's refusal reaches the desk through its message sink as the one reported line.
        Assert.Equal("The heat is not in progress.", said.Single());
        Assert.False(desk.Clock.IsRunning);
    }
}
