/*
 * Tests the call room view model against the shared server, signed in as the secretary. The tests
 * cover connecting, opening a heat's room, calling athletes in and back, closing with DNE,
 * reopening, refreshing and switching the language. OpenAsync sets Confirm to always agree, so
 * Close goes through unless a test replaces it. Closing and reopening each use their own hurdle
 * heat, and the tests that call someone in on heat 1 call them back out, so its count returns to 0
 * / 3.
 */
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.CallRoom;
using EvnoVik.Desktop.Core.Localization;

namespace EvnoVik.Tests.Core.CallRoom;

[Collection(ServerCollection.Name)]
public class CallRoomTests(ServerFixture server)
{
    /// <summary>The view model as a call room app makes it.</summary>
    private static CallRoomViewModel NewViewModel(HttpMessageHandler? handler = null) =>
        new(url => new CallRoomClient(new HttpClient(handler ?? new HttpClientHandler()) { BaseAddress = ServerAddress.Parse(url) }));

    /// <summary>Connected as the secretary, with the call room of the heat opened.</summary>
    private async Task<CallRoomViewModel> OpenAsync(Guid heatId)
    {
        var vm = NewViewModel();
        vm.ServerUrl = server.Address.ToString();
        vm.UserName = "secretary";
        // Confirm answers the question the view model asks before closing; returning true lets the
        // close go ahead.
        vm.Confirm = _ => true;
        // The password is passed as the command parameter, not held in a property.
        await vm.ConnectCommand.ExecuteAsync("pw-secretary");
        await vm.OpenCommand.ExecuteAsync(vm.Heats.Single(h => h.HeatId == heatId));
        return vm;
    }

    [Fact]
    public async Task Connect_lists_the_running_competitions_heats_ready_to_call_first_and_shows_why_it_fails()
    {
        var vm = NewViewModel();
        vm.UserName = "secretary";
        // Connect stays disabled with no server address, even with a user name and password.
        Assert.False(vm.ConnectCommand.CanExecute("pw-secretary"));
        vm.ServerUrl = "results.example.org";
        // An address without a scheme is refused with a hint to use https.
        await vm.ConnectCommand.ExecuteAsync("pw-secretary");
        Assert.Equal(Loc.T("Enter the server address as https://host (for example https://results.example.org)."), vm.Status);
        vm.ServerUrl = server.Address.ToString();
        // A wrong password leaves the page signed out, and the status says why.
        await vm.ConnectCommand.ExecuteAsync("wrong");
        Assert.Equal(Loc.T("You are not signed in, or the session has expired. Connect again."), vm.Status);
        Assert.False(vm.IsSignedIn);

        await vm.ConnectCommand.ExecuteAsync("pw-secretary");

        Assert.Equal(Seed.Competition, vm.Competition?.Id);
        Assert.Contains(vm.Heats, h => h.HeatId == Seed.LongJumpHeat);
        // OrderBy on a bool puts false first and is stable, so sorting by Status != Ready and
        // comparing with the list proves that Ready heats come first and the rest keep their
        // order.
        Assert.Equal(vm.Heats.OrderBy(h => h.Status != HeatStatus.Ready), vm.Heats);
        var hurdles = vm.Heats.Where(h => h.CompetitionEventId == Seed.Hurdles).ToList();
        Assert.Equal(["110 m hurdles men, Heats 1", "110 m hurdles men, Heats 2", "110 m hurdles men, Heats 3"], hurdles.Select(h => h.Name));
        // The third heat has two athletes and the first two heats three each; nobody in heat 1 has
        // been called in yet.
        Assert.Equal([3, 3, 2], hurdles.Select(h => h.Athletes));
        Assert.Equal("0 / 3", hurdles[0].CountText);
    }

    [Fact]
    public async Task Opening_a_call_room_shows_it_open_with_the_heats_athletes()
    {
        var vm = await OpenAsync(Seed.HurdlesHeat1);

        Assert.True(vm.IsOpen);
        Assert.Equal("110 m hurdles men, Heats 1 - open", vm.RoomTitle);
        Assert.Equal(["101", "102", "103"], vm.Athletes.Select(a => a.Bib));
        Assert.True(vm.Heats.Single(h => h.HeatId == Seed.HurdlesHeat1).Open);
    }

    [Fact]
    public async Task The_call_room_of_a_started_heat_does_not_open()
    {
        var vm = await OpenAsync(Seed.LongJumpHeat);

        // The long jump heat has already started, so the open is refused and no room heat id is
        // set.
        Assert.Equal("The heat has started: its call room cannot be opened.", vm.Status);
        Assert.Null(vm.RoomHeatId);
    }

    [Fact]
    public async Task Toggling_calls_an_athlete_in_and_back()
    {
        var vm = await OpenAsync(Seed.HurdlesHeat1);

        await vm.ToggleCommand.ExecuteAsync(vm.Athletes[0]);
        Assert.True(vm.Athletes[0].ShowedUp);
        Assert.Equal("1 / 3", vm.CountText);
        // The call-in also updates the heat's entry in the list, not only the open room.
        Assert.Equal(1, vm.Heats.Single(h => h.HeatId == Seed.HurdlesHeat1).CalledIn);

        await vm.ToggleCommand.ExecuteAsync(vm.Athletes[0]);
        Assert.False(vm.Athletes[0].ShowedUp);
        Assert.Equal("0 / 3", vm.CountText);
    }

    [Fact]
    public async Task Closing_after_the_confirmation_gives_DNE_to_who_did_not_show_up()
    {
        var vm = await OpenAsync(Seed.HurdlesHeat2);
        await vm.ToggleCommand.ExecuteAsync(vm.Athletes[0]);
        string? question = null;
        // The lambda records the question it was given and returns false, because the question is
        // never null. The first Close is therefore declined and the room stays open.
        vm.Confirm = q => (question = q) is null;

        await vm.CloseCommand.ExecuteAsync();
        Assert.True(vm.IsOpen);
        vm.Confirm = _ => true;
        await vm.CloseCommand.ExecuteAsync();

        // Heat 2 has three athletes and one was called in, so both the question and the status
        // count 2 DNE.
        Assert.Equal(Loc.F("Close the call room of {0}? {1} athlete(s) who did not show up get DNE.", "110 m hurdles men, Heats 2", 2), question);
        Assert.Equal(Loc.F("The call room is closed. DNE: {0}.", 2), vm.Status);
        Assert.Equal([false, true, true], vm.Athletes.Select(a => a.Missing));
        Assert.True(vm.CanReopen);
    }

    [Fact]
    public async Task Reopening_a_closed_call_room_takes_its_DNE_back()
    {
        var vm = await OpenAsync(Seed.HurdlesHeat3);
        // Nobody in heat 3 was called in, so closing marks both of its athletes missing.
        await vm.CloseCommand.ExecuteAsync();
        Assert.All(vm.Athletes, a => Assert.True(a.Missing));

        await vm.ReopenCommand.ExecuteAsync();

        Assert.True(vm.IsOpen);
        Assert.All(vm.Athletes, a => Assert.Equal(ParticipationStatus.Active, a.Status));
    }

    [Fact]
    public async Task Refresh_shows_another_desks_call_in_and_the_language_switch_translates_the_room()
    {
        var vm = await OpenAsync(Seed.HurdlesHeat1);
        // A second client with its own signed-in session stands in for another desk.
        var desk = new CallRoomClient(await server.SignedInHttpAsync());
        var athlete = vm.Athletes.Single(a => a.Bib == "102").HeatAthleteId;
        await desk.ToggleAsync(athlete);

        // The page refreshes between the desk's two toggles, so it sees 102 called in. The second
        // toggle calls 102 back out for later tests, and the page still shows the state it last
        // fetched.
        await vm.RefreshCommand.ExecuteAsync();
        await desk.ToggleAsync(athlete);

        Assert.True(vm.Athletes.Single(a => a.Bib == "102").ShowedUp);
        Assert.Equal("1 / 3", vm.Heats.Single(h => h.HeatId == Seed.HurdlesHeat1).CountText);
        try
        {
            vm.SetLanguageCommand.Execute("et");
            await vm.RefreshCommand.ExecuteAsync();
            // The heat name is server data and stays in English; only the room's state word is
            // translated.
            Assert.Equal("110 m hurdles men, Heats 1 - avatud", vm.RoomTitle);
            Assert.StartsWith("Uuendatud", vm.Status);
        }
        finally
        {
            // The language is switched back through the command so the shared setting is English
            // for the other tests.
            vm.SetLanguageCommand.Execute("en");
        }
    }

    [Fact]
    public async Task A_refresh_that_lands_after_another_competition_is_picked_is_done_again_for_it()
    {
        var handler = new HoldingHandler();
        var vm = NewViewModel(handler);
        vm.ServerUrl = server.Address.ToString();
        vm.UserName = "secretary";
        await vm.ConnectCommand.ExecuteAsync("pw-secretary");
        // The refresh of the main competition's call room is held while CIS Day gets selected.
        handler.Hold = $"competitions/{Seed.Competition}/call-room";
        var refresh = vm.RefreshAsync();
        handler.Hold = null;
        await vm.SelectCompetitionAsync(vm.Competitions.Single(c => c.Id == Seed.CisDay));

        handler.Release.SetResult();
        await refresh;

        Assert.Equal(Seed.CisDay, vm.Competition?.Id);
        // After release, the page stays on CIS Day with no hurdle heats, so the late refresh was
        // redone for the competition now selected.
        Assert.DoesNotContain(vm.Heats, h => h.CompetitionEventId == Seed.Hurdles);
    }
}
