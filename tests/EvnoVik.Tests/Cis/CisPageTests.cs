/*
 * Exercises the CIS view model against the shared test server, built the way the desktop window
 * builds it: with a factory for the HTTP client and one for the per-competition favourites store.
 * Most tests start from OpenAsync, which connects and selects the seeded CIS Day competition, so
 * they begin with its timetable and live round. Two tests put a HoldingHandler under the client to
 * stall one request while something else is picked, then release it to check that stale replies
 * are dropped or redone. Tests that change server state, the language or files undo it in finally
 * blocks, so the shared fixture stays as seeded.
 */
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Cis;
using EvnoVik.Desktop.Core.Localization;

namespace EvnoVik.Tests.Cis;

/// <summary>The CIS page as MainWindow makes it, on "CIS Day": 60 m heats, shot put and pole vault, all three running.</summary>
[Collection(ServerCollection.Name)]
public class CisPageTests(ServerFixture server)
{
    /// <summary>
    /// The handler parameter lets a test place its own message handler under every client the page
    /// creates; without one, a plain HttpClientHandler is used. The client factory receives a URL
    /// and parses it into the base address.
    /// </summary>
    internal static CisViewModel NewPage(HttpMessageHandler? handler = null) =>
        new(url => new CisClient(new HttpClient(handler ?? new HttpClientHandler()) { BaseAddress = ServerAddress.Parse(url) }), id => new FileFavouriteStore(id));

    /// <summary>
    /// Leaves the page connected to the fixture's server with CIS Day selected, the starting state
    /// the other tests assume. Single throws if CIS Day is missing from the list or appears more
    /// than once.
    /// </summary>
    internal static async Task<CisViewModel> OpenAsync(ServerFixture server, HttpMessageHandler? handler = null)
    {
        var vm = NewPage(handler);
        vm.ServerUrl = server.Address.ToString();
        await vm.ConnectCommand.ExecuteAsync();
        await vm.SelectCompetitionAsync(vm.Competitions.Single(c => c.Id == Seed.CisDay));
        return vm;
    }

    [Fact]
    public async Task Connecting_lists_running_competitions_first_and_a_blank_or_unprotected_address_is_refused()
    {
        var vm = NewPage();
        // A whitespace-only address keeps Connect disabled.
        vm.ServerUrl = " ";
        Assert.False(vm.ConnectCommand.CanExecute(null));
        // A plain http address that is not localhost is refused only when the command runs, and
        // the refusal reaches Status as two translated sentences joined together.
        vm.ServerUrl = "http://results.example.org";
        await vm.ConnectCommand.ExecuteAsync();
        Assert.Equal(Loc.T("This address would send the password and results unprotected over the network. ")
            + Loc.T("Use https:// (plain http is only allowed for localhost)."), vm.Status);

        vm.ServerUrl = server.Address.ToString();
        await vm.ConnectCommand.ExecuteAsync();

        // Each competition is mapped to whether it is running, and the list is compared with its
        // descending sort. True sorts after false, so a descending sort puts true first, which
        // proves that all running competitions come before the rest.
        var running = vm.Competitions.Select(c => c.State == CompetitionState.Running).ToList();
        Assert.Equal(running.OrderDescending(), running);
        // Without a non-running entry, the order check above would pass trivially.
        Assert.Contains(false, running);
        // The running one starting last is opened.
        Assert.Equal(Seed.Competition, vm.Competition?.Id);
    }

    [Fact]
    public async Task A_picked_competition_shows_its_timetable_and_follows_the_live_round_until_one_is_picked_by_hand()
    {
        var vm = await OpenAsync(server);

        Assert.Equal(["10:00 60 m women - Heats", "11:00 Shot put women", "12:00 Pole vault women", "13:00 60 m women - Final"],
            vm.Timetable.Select(t => $"{t.Time} {t.Title}"));
        // The final at 13:00 is the only entry that is not running.
        Assert.Equal([true, true, true, false], vm.Timetable.Select(t => t.Running));
        // The heat started last is the live one: the pole vault, with its marks per height.
        Assert.Equal("Pole vault women", vm.Chosen?.Title);
        var flight = vm.Heats.Single();
        // The bracketed height in the bar-raise line is the same 3.40 that the flight title names.
        Assert.Equal(("Flight 1 - In progress - Bar 3.40", "Bar raises: 3.00  3.20  [3.40]  3.50  3.60"), (flight.Title, flight.Heights));
        Assert.Equal(["3.00", "3.20", "3.40"], flight.Columns!.Select(c => c.Text));
        // Each row is bib, best result and rank, then one cell per column height. The last two
        // athletes have no result or rank. The last one has an empty cell for every height because
        // their start height, 3.60, is above all three columns.
        Assert.Equal(["208 3.20 1 |o|x", "205 3.20 2 o|xo|", "206   xxx||", "207   ||"],
            flight.Rows.Select(r => $"{r.Bib} {r.Row.Result} {r.Row.Rank} {string.Join("|", r.Cells.Select(c => c.Text))}"));
        Assert.Equal("3.60", flight.Rows[3].Row.StartHeight);

        // Choosing a timetable row by hand stops the page following the live round, so the refresh
        // keeps the 60 m heats instead of jumping back to the pole vault.
        await vm.ChooseAsync(vm.Timetable[0]);
        await vm.RefreshCommand.ExecuteAsync();

        Assert.Equal("60 m women - Heats", vm.RoundTitle);
    }

    [Fact]
    public async Task A_round_reply_that_lands_after_another_round_is_picked_is_dropped()
    {
        var handler = new HoldingHandler();
        var vm = await OpenAsync(server, handler);
        // The held path carries the first event's id, so only the rounds request for the 60 m
        // heats is stalled.
        handler.Hold = $"competition-events/{vm.Timetable[0].Row.CompetitionEventId}/rounds";
        var heats = vm.ChooseAsync(vm.Timetable[0]);
        handler.Hold = null;
        // The second choice completes fully while the first is still waiting, so the old reply can
        // only arrive afterwards.
        await vm.ChooseAsync(vm.Timetable[1]);

        handler.Release.SetResult();
        await heats;

        // The shot put stays shown, so the late heats reply was discarded rather than overwriting
        // the newer choice.
        Assert.Equal(("Shot put women", "Flight 1 - In progress"), (vm.RoundTitle, vm.Heats.Single().Title));
    }

    [Fact]
    public async Task A_refresh_that_lands_after_another_competition_is_picked_is_done_again_for_it()
    {
        var handler = new HoldingHandler();
        var vm = await OpenAsync(server, handler);
        // A refresh of CIS Day is held on its /cis request while the main seeded competition gets
        // selected.
        handler.Hold = "/cis";
        var refresh = vm.RefreshAsync();
        handler.Hold = null;
        await vm.SelectCompetitionAsync(vm.Competitions.Single(c => c.Id == Seed.Competition));

        handler.Release.SetResult();
        await refresh;

        // After release, the timetable holds the other competition's 100 m event. The late refresh
        // was therefore run again for the competition now selected, instead of restoring CIS Day.
        Assert.Contains(vm.Timetable, t => t.Row.CompetitionEventId == Seed.Sprint100);
    }

    [Fact]
    public async Task A_round_opened_by_hand_shows_its_heats_or_flights_and_the_summary_only_when_there_are_several()
    {
        var vm = await OpenAsync(server);

        await vm.ChooseAsync(vm.Timetable[0]);
        Assert.Equal(["Heat 1 - Closed", "Heat 2 - In progress"], vm.Heats.Select(h => h.Title));
        Assert.Equal("4 205", vm.Heats[1].Rows.Select(r => $"{r.Row.Lane} {r.Bib}").Last());
        Assert.True(vm.ShowSummary);
        Assert.Equal(["1 202 7.45", "2 204 7.51", "3 201 7.62", "4 206 7.70", "5 203 7.80"],
            vm.Summary.Take(5).Select(r => $"{r.Row.Rank} {r.Bib} {r.Row.Result}"));

        await vm.ChooseAsync(vm.Timetable[1]);
        Assert.False(vm.ShowSummary);
        var flight = vm.Heats.Single();
        Assert.Equal(["1", "2", "3"], flight.Columns!.Select(c => c.Text));
        Assert.Equal(["1 203 12.40||", "2 202 11.80|12.35|", "3 201 12.10|X|", " 204 X||"],
            flight.Rows.Select(r => $"{r.Row.Rank} {r.Bib} {string.Join("|", r.Cells.Select(c => c.Text))}"));
    }

    [Fact]
    public async Task The_running_heat_cards_show_who_was_last_is_up_and_is_next_with_the_clock_and_those_starting_later()
    {
        var state = server.State;
        var heat = state.Heats[Seed.CisPoleVaultHeat];
        // The attempt clock is started on the server state under its lock before the page opens,
        // with 60 seconds and bib 205 up, so the first load already sees a running clock. The
        // finally block stops it again so other tests find the heat idle.
        lock (state.Gate) heat.StartAttemptClock(DateTimeOffset.UtcNow, 60, RowOf(Seed.CisPoleVaultHeat, "205"));
        try
        {
            var vm = await OpenAsync(server);

            Assert.Equal(["60 m women - heat 2 | In progress", "Shot put women | Round 2", "Pole vault women | Bar 3.40"],
                vm.Running.Select(c => $"{c.Title} | {c.Detail}"));
            // The shot put card's Next line has no result yet, so it prints with a trailing space.
            Assert.Equal(["Last 202 12.35", "Up now 203 12.40", "Next 204 "], vm.Running[1].Lines.Select(l => $"{l.Label} {l.Bib} {l.Athlete.Result}"));
            var vault = vm.Running[2];
            Assert.Equal(["Last 208", "Up now 205", "Next 208"], vault.Lines.Select(l => $"{l.Label} {l.Bib}"));
            // The clock reads 1:00 from the 60 seconds given. Later lists the athlete whose start
            // height, 3.60, is above the current bar of 3.40.
            Assert.Equal(("1:00", "Starting later: 207 Piia Pärn 3.60"), (vault.Clock, vault.Later));
        }
        finally
        {
            lock (state.Gate) heat.StopAttemptClock();
        }
    }

    [Fact]
    public async Task A_refresh_picks_up_a_new_result()
    {
        var vm = await OpenAsync(server);
        await vm.ChooseAsync(vm.Timetable[0]);
        var api = await server.SignedInAsync();
        var row = RowOf(Seed.Cis60Heat2, "205");
        // Submitted through a signed-in API client, the value 7990 for bib 205 in heat 2 is shown
        // as 7.99, so it is in milliseconds.
        await api.SubmitTrackResultAsync(Seed.Cis60Heat2, row, 7990, null, null);
        try
        {
            await vm.RefreshCommand.ExecuteAsync();

            Assert.Equal("3 205 7.99", vm.Heats[1].Rows.Select(r => $"{r.Row.Rank} {r.Bib} {r.Row.Result}").Last());
            // In the summary over both heats, 7.99 falls after the five marks from 7.45 to 7.80,
            // which gives rank 6.
            Assert.Equal(6, vm.Summary.Single(r => r.Bib == "205").Row.Rank);
        }
        finally
        {
            // The result is cleared so later tests see heat 2 as seeded.
            await api.ClearTrackResultAsync(Seed.Cis60Heat2, row);
        }
    }

    [Fact]
    public async Task A_favourite_bib_is_marked_everywhere_and_kept_in_a_file_per_competition()
    {
        // This is where the test expects the favourite store to write for CIS Day: one file per
        // competition, with the id formatted as N, that is 32 hex digits and no dashes.
        var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvnoVik", "Cis", $"favourites-{Seed.CisDay:N}.txt");
        try
        {
            var vm = await OpenAsync(server);
            vm.ToggleFavouriteCommand.Execute("205");

            Assert.True(vm.Heats[0].Rows.Single(r => r.Bib == "205").IsFavourite);
            // The same bib is also marked on the pole vault card, on its Up now line.
            Assert.True(vm.Running[2].Lines.Single(l => l.IsNow).IsFavourite);
            Assert.Equal(["205"], File.ReadAllLines(file));
            // A freshly opened page reads the file back and marks 205 again, while the store for
            // another competition does not contain it.
            Assert.True((await OpenAsync(server)).Heats[0].Rows.Single(r => r.Bib == "205").IsFavourite);
            Assert.False(new FileFavouriteStore(Seed.Competition).Contains("205"));
        }
        finally
        {
            if (File.Exists(file)) File.Delete(file);
        }
    }

    [Fact]
    public async Task Switching_the_language_rebuilds_the_texts_in_Estonian()
    {
        var vm = await OpenAsync(server);
        try
        {
            vm.SetLanguageCommand.Execute("et");
            // The test polls Status up to 100 times, 50 ms apart, which is about five seconds. It
            // goes on once Status starts with Uuendatud, the status the rebuilt page shows.
            for (var i = 0; i < 100 && !vm.Status.StartsWith("Uuendatud"); i++) await Task.Delay(50);

            // Only the fixed words are translated; the event name that comes from the server stays
            // as entered.
            Assert.Equal("60 m women - Jooksud", vm.Timetable[0].Title);
            Assert.Equal(["Voor 2", "Latt 3.40"], vm.Running.Skip(1).Select(c => c.Detail));
            Assert.Equal("Grupp 1 - Käib - Latt 3.40", vm.Heats.Single().Title);
        }
        finally
        {
            // Loc.Instance is shared, so the language is set back to English for the other tests.
            Loc.Instance.SetLanguage("en");
        }
    }

    /// <summary>
    /// Finds the heat-athlete id for a bib in a heat by reading the server state under its lock.
    /// Single throws if the bib is missing from that heat or appears twice.
    /// </summary>
    private Guid RowOf(Guid heat, string bib)
    {
        var state = server.State;
        lock (state.Gate) return state.HeatAthletes.Values.Single(r => r.HeatId == heat && state.RegistrationOf(r).Bib == bib).Id;
    }
}
