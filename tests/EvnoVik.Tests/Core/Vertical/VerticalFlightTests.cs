/*
 * Enters pole vault flights through the view model the results app opens, signed in as the
 * referee. OpenAsync loads a seeded flight, and every status-line message goes into the said list.
 * SetBarAsync and EnterAsync type into the page and run its commands as a user would, one mark
 * character at a time. The tests check the bar and its height schedule, a saved starting height,
 * how attempts move the selection and rank or eliminate athletes, undo, statuses, closing, and a
 * jump-off for a tie in first place.
 */
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Results;
using EvnoVik.Desktop.Core.Timing;
using EvnoVik.Domain.Results.Vertical;
using VerticalAttemptOutcome = EvnoVik.Desktop.Core.Api.VerticalAttemptOutcome;

namespace EvnoVik.Tests.Core.Vertical;

/// <summary>The pole vault flights of the seed, entered through the view model the results app opens.</summary>
[Collection(ServerCollection.Name)]
public class VerticalFlightTests(ServerFixture server)
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test starts with an empty message
    /// list.
    /// </summary>
    private readonly List<string> said = [];

    private async Task<VerticalHeatViewModel> OpenAsync(Guid flight)
    {
        var api = new EvnoVikApiClient(server.NewHttp());
        var session = await api.LoginAsync("referee", "pw-referee");
        // The discipline, event name and event are set on the page directly, before it loads.
        var vm = new VerticalHeatViewModel(api, flight, "Pole vault men - Final", said.Add, session)
        {
            Discipline = DisciplineType.VerticalJump, EventName = "Pole vault men", EventId = Seed.PoleVault,
        };
        await vm.LoadAsync();
        return vm;
    }

    private static async Task SetBarAsync(VerticalHeatViewModel vm, string bar)
    {
        vm.BarHeightText = bar;
        await vm.SetBarCommand.ExecuteAsync();
    }

    private static async Task EnterAsync(VerticalHeatViewModel vm, string marks)
    {
        // Each character is typed and submitted as its own entry, so "ox" is two attempts.
        foreach (var mark in marks)
        {
            vm.EntryText = mark.ToString();
            await vm.EntryTypedCommand.ExecuteAsync();
        }
    }

    [Fact]
    public async Task The_bar_is_set_moved_by_the_step_or_along_the_schedule_and_a_bad_schedule_is_refused()
    {
        var vm = await OpenAsync(Seed.PoleVaultBarFlight);
        // Heights are typed in metres while the step is in centimetres: 4.00 raised by a step of 5
        // gives 4.05.
        await SetBarAsync(vm, "4.00");
        vm.BarStepText = "5";
        await vm.RaiseBarCommand.ExecuteAsync();
        Assert.Equal("4.05", vm.BarHeightText);
        await vm.LowerBarCommand.ExecuteAsync();
        Assert.Equal("4.00", vm.BarHeightText);

        // Space and semicolon both separate heights, and the saved schedule shows them
        // space-separated.
        vm.HeightsText = "4.00 4.20;4.40";
        await vm.SaveHeightsCommand.ExecuteAsync();
        // With a schedule saved, raising the bar goes from 4.00 to the next height on it, 4.20,
        // not by the step.
        await vm.RaiseBarCommand.ExecuteAsync();
        Assert.Equal(("4.00 4.20 4.40", "4.20"), (vm.HeightsText, vm.BarHeightText));

        // A rise of 2 cm with a step of 5 is refused. The status line shows the message
        // BarRaise.CheckSchedule gives for those numbers, in centimetres.
        vm.HeightsText = "4.00 4.02";
        await vm.SaveHeightsCommand.ExecuteAsync();
        Assert.Equal(BarRaise.CheckSchedule([400, 402], 5), said[^1]);
        await vm.LoadAsync();
        // After the reload the earlier schedule is still there, so the refused one was never
        // stored.
        Assert.Equal("4.00 4.20 4.40", vm.HeightsText);
    }

    [Fact]
    public async Task A_starting_height_is_saved_and_shown_on_another_screen()
    {
        var vm = await OpenAsync(Seed.PoleVaultBarFlight);
        var row = vm.Rows.Single(r => r.Bib == "102");
        row.InitialHeightText = "3.90";
        await row.SaveInitialHeightCommand.ExecuteAsync();

        // A second page on the same flight reads the starting height from the server, not from the
        // first page.
        var other = await OpenAsync(Seed.PoleVaultBarFlight);
        Assert.Equal("3.90", other.Rows.Single(r => r.Bib == "102").InitialHeightText);
    }

    [Fact]
    public async Task Attempts_rank_and_put_out_and_undo_statuses_and_close_follow()
    {
        var vm = await OpenAsync(Seed.PoleVaultAttemptsFlight);
        var (first, second, third) = (vm.Rows.Single(r => r.Bib == "104"), vm.Rows.Single(r => r.Bib == "105"), vm.Rows.Single(r => r.Bib == "106"));
        await SetBarAsync(vm, "4.00");
        // Setting the bar selects the first athlete due, and the clock offers its start time.
        Assert.Same(first, vm.Selected);
        Assert.Equal("Start the clock 1:00", vm.Clock.StartText);

        // 104 clears, 105 fails, 106 passes, then 105 is the only one due until three failures put him out.
        await EnterAsync(vm, "ox");
        // The infield display reads the flight through a function, so it sees the page's current
        // state whenever it refreshes.
        using var infield = new InfieldDisplayViewModel(() => vm, new TimingSettings());
        infield.Refresh();
        await EnterAsync(vm, "-");
        // On the infield display a pass is shown as it is, not as a valid jump.
        infield.SetModeCommand.Execute("result");
        Assert.Equal(("4.00 -", ""), (infield.Big, infield.BigState));
        Assert.Same(second, vm.Selected);
        // The pole vault's attempt time with three still in: two minutes.
        Assert.Equal("Start the clock 2:00", vm.Clock.StartText);
        await EnterAsync(vm, "xx");
        // 104 has cleared, 105 is out after three failures and 106 has passed, so nobody is due at
        // this height.
        Assert.Null(vm.Selected);
        Assert.Equal(("4.00", "1", "4.00 O"), (first.BestText, first.RankText, first.HistoryText));
        Assert.Equal((true, "Out", ""), (second.IsEliminated, second.StatusText, second.RankText));
        Assert.Equal("4.00 -", third.HistoryText);

        // Undoing the last failure removes it from the history, ends the elimination and makes 105
        // the one due again.
        await second.UndoCommand.ExecuteAsync();
        Assert.Equal((false, "4.00 XX"), (second.IsEliminated, second.HistoryText));
        Assert.Same(second, vm.Selected);

        third.ReasonText = "injury";
        await third.RetiredCommand.ExecuteAsync();
        await first.VaCommand.ExecuteAsync();
        // A reason typed before retiring is shown after the "r". VA clears the athlete's rank.
        Assert.Equal(("r injury", "VA", ""), (third.StatusText, first.StatusText, first.RankText));

        await vm.CloseCommand.ExecuteAsync();
        Assert.Equal(HeatStatus.Closed, vm.Status);
        Assert.Empty(said);
    }

    [Fact]
    public async Task A_tie_for_first_is_settled_by_a_jump_off_whose_bar_follows_the_rule()
    {
        var vm = await OpenAsync(Seed.PoleVaultJumpOffFlight);
        var (a, b) = (vm.Rows.Single(r => r.Bib == "107"), vm.Rows.Single(r => r.Bib == "108"));
        // Both athletes clear 4.00. At 4.05 five failures still leave one attempt, so no jump-off
        // is offered yet.
        await SetBarAsync(vm, "4.00");
        await EnterAsync(vm, "oo");
        vm.BarStepText = "5";
        await vm.RaiseBarCommand.ExecuteAsync();
        await EnterAsync(vm, "xxxxx");
        Assert.False(vm.JumpOffAvailable);
        // The sixth failure puts both out at 4.05 with equal records, which makes the first place
        // a tie and allows a jump-off.
        await EnterAsync(vm, "x");
        Assert.True(vm.JumpOffAvailable);

        vm.JumpOffStartText = "4.05";
        vm.JumpOffStepText = "5";
        // The jump-off starts at the height and step typed above, and both athletes wait for their
        // jump.
        await vm.StartJumpOffCommand.ExecuteAsync();
        Assert.Equal((true, "4.05", true), (vm.JumpOffStarted, vm.BarHeightText, a.IsWaitingInJumpOff && b.IsWaitingInJumpOff));

        // Nobody clears: the bar comes down a step; then only 107 clears and wins.
        await a.JumpOffFailedCommand.ExecuteAsync();
        await b.JumpOffFailedCommand.ExecuteAsync();
        // When both fail at 4.05, the bar comes down by the 5 cm step to 4.00.
        Assert.Equal("4.00", vm.BarHeightText);
        await a.JumpOffClearedCommand.ExecuteAsync();
        await b.JumpOffFailedCommand.ExecuteAsync();
        // At 4.00 only 107 clears, which decides the jump-off: 107 ranks first and 108 second.
        Assert.Equal(("1", "2"), (a.RankText, b.RankText));
        Assert.Equal("Jump-off decided: winner 107 Rasmus Rebane.", vm.JumpOffText);
        Assert.Empty(said);
    }
}
