/*
 * Drives a track heat page the way the desktop app does, against the shared test server.
 * TrackHeats opens a heat view model signed in as the secretary, collects every status-line
 * message in a list, and can start the heat first. The tests walk the heat's states, typed times
 * and ranks, participation statuses, cards and marks, heat settings, relay runners, reaction times
 * and the photo finish. Because the server fixture is shared by the collection, several tests put
 * a row or a setting back at their end so the seeded heats stay usable.
 */
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Results;
using EvnoVik.Desktop.Core.Timing;

namespace EvnoVik.Tests.Core.Track;

/// <summary>A track heat page as a desktop app opens it: signed in, with its session and a status line.</summary>
public static class TrackHeats
{
    /// <summary>
    /// Each call builds its own client and session, so two calls on one heat give two independent
    /// pages, as two desks would.
    /// </summary>
    public static async Task<(TrackHeatViewModel Vm, List<string> Said, EvnoVikApiClient Api)> OpenAsync(
        ServerFixture server, Guid heat, bool start = true, bool relay = false, HeatTimingContext? timing = null)
    {
        var api = new EvnoVikApiClient(server.NewHttp());
        // Opening as the secretary is what lets every command in these tests run without a refusal
        // message.
        var session = await api.LoginAsync("secretary", "pw-secretary");
        var said = new List<string>();
        // said.Add is the status line: every message the page shows ends up in the list, and an
        // empty list means nothing was refused.
        var vm = new TrackHeatViewModel(api, heat, "Heat", said.Add, session, timing) { IsRelay = relay };
        await vm.LoadAsync();
        // Only a heat still Ready is started, so reopening a heat that is already running does not
        // send a second start.
        if (start && vm.Status == HeatStatus.Ready) await vm.StartCommand.ExecuteAsync();
        return (vm, said, api);
    }

    /// <summary>
    /// Single throws when the bib is missing or appears twice, so a wrong seed fails here and not
    /// in a later assertion.
    /// </summary>
    public static TrackRowViewModel Row(this TrackHeatViewModel vm, string bib) => vm.Rows.Single(x => x.Bib == bib);

    /// <summary>Waits for what a watcher, a timer or a socket brings about, at most ten seconds.</summary>
    public static async Task Until(Func<bool> done)
    {
        // At most 100 waits of 100 ms. On timeout it returns without failing, and the caller's
        // next assertion reports the miss.
        for (var i = 0; i < 100 && !done(); i++) await Task.Delay(100);
    }
}

[Collection(ServerCollection.Name)]
public class TrackHeatTests(ServerFixture server)
{
    /// <summary>
    /// Only the end of the next-step text is compared, in its localized form, so the leading part
    /// of the text may change freely.
    /// </summary>
    private static bool Next(TrackHeatViewModel vm, string step) => vm.NextStepText.EndsWith(Loc.T(step));

    [Fact]
    public async Task A_heat_goes_from_start_to_official_and_a_refused_step_shows_the_rule()
    {
        var (vm, said, _) = await TrackHeats.OpenAsync(server, Seed.Sprint100Heat1, start: false);
        // A second page on the same heat stays on what it loaded, so its commands show how the
        // server refuses steps made from a stale state.
        var (stale, staleSaid, _) = await TrackHeats.OpenAsync(server, Seed.Sprint100Heat1, start: false);
        Assert.True(Next(vm, "start the heat, then enter the results."));

        await vm.StartCommand.ExecuteAsync();
        Assert.Equal(HeatStatus.InProgress, vm.Status);
        Assert.True(Next(vm, "enter the results and close the heat."));
        // The other page has already started the heat, so this start is refused and the rule
        // appears on the stale page's status line only.
        await stale.StartCommand.ExecuteAsync();
        Assert.Equal("Heat is not ready.", staleSaid.Last());

        // After reloading, the stale page sees the heat in progress. Its close is then refused
        // because the first page closes the heat in between.
        await stale.LoadAsync();
        await vm.CloseCommand.ExecuteAsync();
        Assert.Equal((HeatStatus.Closed, ResultStatus.Unofficial), (vm.Status, vm.ResultStatus));
        await stale.CloseCommand.ExecuteAsync();
        Assert.Equal("Heat is not ready to close.", staleSaid.Last());

        // Reopening takes the heat back to in progress and the results from unofficial to live.
        await vm.ReopenCommand.ExecuteAsync();
        Assert.Equal((HeatStatus.InProgress, ResultStatus.Live), (vm.Status, vm.ResultStatus));
        await vm.CloseCommand.ExecuteAsync();
        // Official needs the checked step first. Next then names marking official as the only step
        // left.
        await vm.CheckedCommand.ExecuteAsync();
        Assert.True(Next(vm, "mark the results official."));
        await vm.OfficialCommand.ExecuteAsync();
        Assert.Equal(ResultStatus.Official, vm.ResultStatus);
        Assert.True(Next(vm, "the results are official."));
        // None of the refusals above reached the first page's status line.
        Assert.Empty(said);
    }

    [Fact]
    public async Task Typed_times_are_saved_ranked_with_ties_sharing_and_cleared()
    {
        var (vm, said, _) = await TrackHeats.OpenAsync(server, Seed.Sprint100Heat2);
        // The second time is typed with a comma and must equal 10.53. The third gives a finish
        // order and a wind as text.
        foreach (var (bib, time, order, wind) in new[] { ("104", "10.53", "", ""), ("105", "10,53", "", ""), ("106", "10.601", "3", "0.44") })
        {
            var row = vm.Row(bib);
            (row.TimeText, row.FinishOrderText, row.WindText) = (time, order, wind);
            await row.SubmitCommand.ExecuteAsync();
        }

        var (reloaded, _, _) = await TrackHeats.OpenAsync(server, Seed.Sprint100Heat2);
        // The two equal times share rank 1, and the next athlete gets rank 3, not 2.
        Assert.Equal(["1", "1", "3"], new[] { "104", "105", "106" }.Select(b => reloaded.Row(b).RankText));
        // Shown rounded up to hundredths, the wind up to tenths.
        Assert.Equal(("10.61", "3", "0.5"), (reloaded.Row("106").TimeText, reloaded.Row("106").FinishOrderText, reloaded.Row("106").WindText));

        await reloaded.Row("106").ClearTimeCommand.ExecuteAsync();
        // Clearing the time also clears the rank, because ranks only come from times.
        Assert.Equal(("", ""), (reloaded.Row("106").TimeText, reloaded.Row("106").RankText));

        var bad = reloaded.Row("106");
        // A time that does not parse sets the row's Error, and the reload below shows that nothing
        // was stored.
        bad.TimeText = "10.5x";
        await bad.SubmitCommand.ExecuteAsync();
        Assert.NotNull(bad.Error);
        await reloaded.LoadAsync();
        Assert.Null(reloaded.Row("106").Rank);
        Assert.Empty(said);
    }

    [Fact]
    public async Task Statuses_out_of_competition_and_a_false_start_take_the_athlete_out_of_the_ranking()
    {
        var (vm, said, api) = await TrackHeats.OpenAsync(server, Seed.Sprint100Heat2);
        var row = vm.Row("105");
        // The time is sent in thousandths: 10_700 is 10.700 s. This gives the row a rank that each
        // status below must take away.
        await api.SubmitTrackResultAsync(vm.HeatId, row.HeatAthleteId, 10_700, null, null);

        row.ReasonText = "TR17.3";
        // Each status is set in turn on the same row. Only the last one, DNE, stays in effect.
        foreach (var command in new[] { row.DnsCommand, row.DnfCommand, row.DqCommand, row.DneCommand })
        {
            await command.ExecuteAsync();
            Assert.Null(row.Rank);
        }
        // The status text joins the status and the reason typed before, "DNE TR17.3".
        Assert.Equal((ParticipationStatus.Dne, "DNE TR17.3"), (row.Status, row.StatusText));
        await row.ActiveCommand.ExecuteAsync();
        Assert.Equal((ParticipationStatus.Active, ""), (row.Status, row.StatusText));
        // Going back to active brings the rank back from the stored time.
        Assert.NotNull(row.Rank);

        // The out-of-competition command toggles: the first run marks it and drops the rank, the
        // second lifts it.
        await row.VaCommand.ExecuteAsync();
        Assert.True(row.IsOutOfCompetition);
        Assert.Null(row.Rank);
        await row.VaCommand.ExecuteAsync();
        Assert.False(row.IsOutOfCompetition);

        // Not a combined event: the false start disqualifies, with its rule as the reason.
        row.ReasonText = "";
        // The reason was emptied first, so the TR16.8 seen below is filled in by the false start
        // itself.
        await row.FalseStartCommand.ExecuteAsync();
        Assert.Equal((ParticipationStatus.Dq, "TR16.8"), (row.Status, row.ReasonText));
        Assert.Null(row.Rank);
        // The row is made active again and its time cleared, so later tests on this shared heat
        // find it as seeded.
        await row.ActiveCommand.ExecuteAsync();
        await row.ClearTimeCommand.ExecuteAsync();
        Assert.Empty(said);
    }

    [Fact]
    public async Task Cards_count_up_and_protest_and_lane_marks_toggle()
    {
        var (vm, said, _) = await TrackHeats.OpenAsync(server, Seed.Sprint100Heat2);
        var row = vm.Row("106");
        // The note typed here goes with the next card and is cleared once the card is given.
        vm.CardNoteText = "Delayed the start";
        await row.YellowCardCommand.ExecuteAsync();
        // The message ends with the athlete's yellow card count in brackets.
        Assert.EndsWith("(1)", said.Last());
        Assert.Equal("", vm.CardNoteText);
        await row.RedCardCommand.ExecuteAsync();
        await vm.LoadAsync();
        // After a red card and a reload the yellow count is still 1, so a red card does not add to
        // it.
        Assert.Equal(1, row.YellowCards);

        await row.ProtestCommand.ExecuteAsync();
        // Protest and lane infringement are toggles: each run flips the mark, and the message ends
        // with the letter and on or off.
        Assert.EndsWith("P " + Loc.T("on"), said.Last());
        await row.ProtestCommand.ExecuteAsync();
        Assert.EndsWith("P " + Loc.T("off"), said.Last());
        await row.LaneInfringementCommand.ExecuteAsync();
        Assert.EndsWith("L " + Loc.T("on"), said.Last());
    }

    [Fact]
    public async Task Heat_settings_are_saved_and_the_wind_alone_keeps_the_remarks()
    {
        // The wind is typed with a comma, "1,2".
        var (vm, said, api) = await TrackHeats.OpenAsync(server, Seed.RelayHeat, start: false, relay: true);
        (vm.HeadRefereeText, vm.SecretaryText, vm.HeatWindText, vm.HandTimed, vm.RemarksText) = ("Rein Kohtunik", "Sirje", "1,2", true, "Wet track");
        await vm.SaveSettingsCommand.ExecuteAsync();
        Assert.Equal(Loc.T("Heat settings saved."), said.Last());

        // The wind and remarks are written through the API with the remarks null. After the reload
        // below, the remarks still hold their earlier value.
        await api.SetHeatSettingsAsync(vm.HeatId, await api.GetHeatSettingsAsync(vm.HeatId) with { Wind = -0.4m, Remarks = null });
        var (reloaded, _, _) = await TrackHeats.OpenAsync(server, Seed.RelayHeat, start: false, relay: true);
        await reloaded.LoadSettingsAsync();
        Assert.Equal(("Rein Kohtunik", "Sirje", "-0.4", true, "Wet track"),
            (reloaded.HeadRefereeText, reloaded.SecretaryText, reloaded.HeatWindText, reloaded.HandTimed, reloaded.RemarksText));
        // Hand timing is switched back off, so the shared relay heat keeps its seeded setting for
        // other tests.
        vm.HandTimed = false;
        await vm.SaveSettingsCommand.ExecuteAsync();
    }

    [Fact]
    public async Task Relay_runners_are_saved_per_leg_and_one_runner_on_two_legs_is_refused()
    {
        var (vm, _, api) = await TrackHeats.OpenAsync(server, Seed.RelayHeat, start: false, relay: true);
        await vm.LoadRunnersAsync();
        vm.Selected = vm.Row("R1");
        Assert.Equal(4, vm.Legs.Count);
        // All runners are taken from the first leg's choices, so one choice object stands for one
        // athlete on every leg.
        var runners = new[] { "101", "104", "107", "102" }.Select(bib => vm.Legs[0].Choices.Single(c => c.Bib == bib)).ToList();
        for (var i = 0; i < 4; i++) vm.Legs[i].Runner = runners[i];
        await vm.SaveRunnersCommand.ExecuteAsync();
        Assert.Equal(Loc.T("The runners are saved."), vm.RunnersMessage);

        var (reloaded, _, _) = await TrackHeats.OpenAsync(server, Seed.RelayHeat, start: false, relay: true);
        await reloaded.LoadRunnersAsync();
        reloaded.Selected = reloaded.Row("R1");
        Assert.Equal(runners, reloaded.Legs.Select(x => x.Runner));
        // MembersText lists the runners in leg order, joined with commas.
        Assert.Equal("Karl Kask, Peeter Saar, Rasmus Rebane, Mart Mets", reloaded.Row("R1").MembersText);

        // Putting the first leg's runner on the last leg as well is refused on the page, with the
        // same rule the server gives below.
        reloaded.Legs[3].Runner = runners[0];
        await reloaded.SaveRunnersCommand.ExecuteAsync();
        Assert.Equal(Loc.T("A runner cannot run two legs."), reloaded.RunnersMessage);
        // The API refuses the duplicate with status 409 and the same message, even when the page
        // check is skipped.
        var ex = await Assert.ThrowsAsync<ApiException>(() => api.SetRelayRunnersAsync(vm.HeatId, vm.Selected!.HeatAthleteId, [runners[0].AthleteId, runners[0].AthleteId]));
        Assert.Equal((409, "A runner cannot run two legs."), (ex.StatusCode, ex.Message));
    }

    [Fact]
    public async Task Reaction_times_show_in_the_next_read_and_a_photo_finish_must_be_a_picture()
    {
        var (vm, _, api) = await TrackHeats.OpenAsync(server, Seed.Sprint100Heat2);
        // Reaction times are sent in thousandths: 145 shows as 0.145 and -12 as -0.012.
        await api.SetReactionTimesAsync(vm.HeatId, [new(vm.Row("104").HeatAthleteId, 145), new(vm.Row("105").HeatAthleteId, -12)]);
        await vm.LoadAsync();
        Assert.Equal(("0.145", "-0.012"), (vm.Row("104").ReactionText, vm.Row("105").ReactionText));

        // These bytes are taken as a picture. Plain text in the next call is refused with 409.
        await api.SetPhotoFinishAsync(vm.HeatId, [0xFF, 0xD8, 0xFF, 0xE0, 0xFF, 0xD9]);
        var ex = await Assert.ThrowsAsync<ApiException>(() => api.SetPhotoFinishAsync(vm.HeatId, "not a picture"u8.ToArray()));
        Assert.Equal((409, "The picture is a JPEG or a PNG file."), (ex.StatusCode, ex.Message));
    }
}
