/*
 * Exercises NextRoundViewModel, which lists a finished round's athletes with suggested qualifiers
 * and makes or adds the next round. OpenAsync signs in as the given user, finds the event in the
 * competition and loads the model. The model's success reports go to the shared reports list, and
 * refusals show in Message. The tests change ticks and manual marks, then run GenerateCommand or
 * AddRoundCommand. Afterwards they read rounds and heats back through the same client.
 */
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Results;

namespace EvnoVik.Tests.Core.Rounds;

[Collection(ServerCollection.Name)]
public class NextRoundTests(ServerFixture server)
{
    /// <summary>
    /// xUnit creates a new instance for each test, so the list starts empty in every test.
    /// </summary>
    private readonly List<string> reports = [];

    /// <summary>The window as the results app opens it for an event, with the session of the sign-in.</summary>
    private async Task<(EvnoVikApiClient Api, NextRoundViewModel Vm)> OpenAsync(string user, Guid eventId)
    {
        var api = new EvnoVikApiClient(server.NewHttp());
        var session = await api.LoginAsync(user, "pw-" + user);
        var ev = (await api.GetEventsAsync(Seed.Competition)).Single(e => e.Id == eventId);
        var vm = new NextRoundViewModel(api, ev.Id, ev.Name, session, reports.Add);
        await vm.LoadAsync();
        return (api, vm);
    }

    [Fact]
    public async Task A_finished_round_lists_its_athletes_with_rank_result_and_the_suggested_qualifiers()
    {
        var (_, vm) = await OpenAsync("secretary", Seed.NextRoundHurdles);

        // Q 2 by place in each heat, then q 2 by time: 107 (14.50) and 103 (14.60), not 108 (14.90).
        Assert.Equal(["101", "105", "102", "106", "107", "103", "108", "104"], vm.Rows.Select(r => r.Bib));
        // "Q" marks the qualifiers by place and "q" the qualifiers by time, and only these first
        // six rows carry a mark.
        Assert.Equal(["Q", "Q", "Q", "Q", "q", "q"], vm.Rows.Take(6).Select(r => r.Mark));
        Assert.Equal([true, true, true, true, true, true, false, false], vm.Rows.Select(r => r.Selected));
        var last = vm.Rows[^1];
        // The last row is heat 1, place 4 in its heat, 8th overall, with 15.20.
        Assert.Equal(("1", 4, "8", "15.20"), (last.HeatText, last.Info.HeatRank, last.PlaceText, last.Result));
        Assert.True(vm.CanGenerate);

        // Unticked, ticked again with a mark; a tick without a mark is refused before anything is sent.
        vm.Rows[4].Selected = false;
        // Setting a manual mark ticks the row, and "qJ" maps to QualificationMark.Jury.
        last.ManualMark = "qJ";
        vm.Rows[6].Selected = true;
        Assert.Equal((false, true, QualificationMark.Jury), (vm.Rows[4].Selected, last.Selected, last.ManualMarkValue));
        // A row already qualified by place cannot take a manual mark.
        Assert.False(vm.Rows[0].CanSetManualMark);
        await vm.GenerateCommand.ExecuteAsync();
        // The row ticked without a mark is refused before sending, and Message names that athlete.
        Assert.Contains("Oskar Ots", vm.Message);
    }

    [Fact]
    public async Task The_next_round_is_made_from_the_ticked_athletes_and_its_heats_show_in_the_events()
    {
        var (api, vm) = await OpenAsync("secretary", Seed.NextRoundHurdles);

        // A manual mark ticks 108 as well, so the six suggested qualifiers plus 108 make 7.
        vm.Rows.Single(r => r.Bib == "108").ManualMark = "qR";
        await vm.GenerateCommand.ExecuteAsync();

        Assert.Null(vm.Message);
        // On success Message stays null and exactly one report is sent: 7 athletes in 2 heats.
        Assert.Equal(Loc.F("Next round made: {0} athlete(s) in {1}.", 7, Loc.F("{0} heats", 2)), Assert.Single(reports));
        Assert.Equal("qR", vm.Rows.Single(r => r.Bib == "108").Mark);
        var heats = (await api.GetEventsAsync(Seed.Competition)).Single(e => e.Id == Seed.NextRoundHurdles).Heats.Where(h => h.RoundNumber == 2);
        // The two heats of round 2 appear in the event list, both Ready.
        Assert.Equal([(1, HeatStatus.Ready), (2, HeatStatus.Ready)], heats.Select(h => (h.Number, h.Status)));
    }

    [Fact]
    public async Task The_administrator_adds_a_round_whose_rules_pick_the_qualifiers_of_the_round_before()
    {
        var (api, vm) = await OpenAsync("admin", Seed.NextRoundSprint60);
        // The rows stay empty until a round exists for them to feed.
        Assert.Empty(vm.Rows);

        (vm.NewRoundHeats, vm.NewRoundName, vm.QualifiedByRankText, vm.QualifiedByTimeText, vm.NormText) = ("1", "Final", "1", "1", "7,20");
        await vm.AddRoundCommand.ExecuteAsync();

        Assert.Null(vm.Message);
        // Index 1 is the round just added after the existing one.
        var added = (await api.GetRoundsAsync(Seed.NextRoundSprint60))[1];
        Assert.Equal(("Final", "Final", 1, false), (added.Type, added.Name, added.HeatCount, added.Finished));
        // The winner by place, the faster of the two others by time.
        Assert.Equal([("101", "Q"), ("103", "q"), ("102", "")], vm.Rows.Select(x => (x.Bib, x.Mark)));
    }

    [Fact]
    public async Task A_user_who_is_not_an_administrator_cannot_add_a_round()
    {
        var (_, vm) = await OpenAsync("secretary", Seed.NextRoundSprint60);

        Assert.False(vm.CanAddRound);
        // The command is called directly, past CanAddRound, so the server's 403 shows as an
        // ApiException with the localized message.
        var refused = await Assert.ThrowsAsync<ApiException>(vm.AddRoundAsync);
        Assert.Equal((403, Loc.T("Your account is not allowed to do this.")), (refused.StatusCode, refused.Message));
    }

    [Fact]
    public async Task Wind_measured_is_switched_off_and_back_to_the_rule_for_an_event()
    {
        var api = await server.SignedInAsync();
        // The flag is read fresh from the server on every call.
        async Task<bool> Measured() => (await api.GetEventsAsync(Seed.Competition)).Single(e => e.Id == Seed.NextRoundHurdles).WindMeasured;

        await api.SetWindMeasuredAsync(Seed.NextRoundHurdles, false);
        Assert.False(await Measured());
        // null clears the override, and the event falls back to its rule, which here means wind is
        // measured.
        await api.SetWindMeasuredAsync(Seed.NextRoundHurdles, null);
        Assert.True(await Measured());
    }
}
