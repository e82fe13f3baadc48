/*
 * Covers sign-in and first reads. A wrong password answers 401, and a write without a session
 * gives the localized not-signed-in message. A signed-in client lists competitions, events with
 * their heats and the entry log, and marking the log read clears every New flag. The last test
 * generates a start list and finds its heats in the event list.
 */
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;

namespace EvnoVik.Tests.Core.Server;

[Collection(ServerCollection.Name)]
public class SignInTests(ServerFixture server)
{
    [Fact]
    public async Task A_wrong_password_and_a_write_without_sign_in_are_not_signed_in()
    {
        // The client never calls LoginAsync, so it has no session.
        var api = new EvnoVikApiClient(server.NewHttp());

        var login = await Assert.ThrowsAsync<ApiException>(() => api.LoginAsync("secretary", "wrong"));
        var write = await Assert.ThrowsAsync<ApiException>(() => api.MarkEntryLogReadAsync(Seed.Competition));

        Assert.Equal(401, login.StatusCode);
        Assert.Equal(Loc.T("You are not signed in, or the session has expired. Connect again."), write.Message);
    }

    [Fact]
    public async Task Signed_in_the_client_browses_competitions_events_with_heats_and_the_entry_log()
    {
        var api = await server.SignedInAsync();

        Assert.Contains(await api.GetCompetitionsAsync(), c => c.Id == Seed.Competition && c.State == CompetitionState.Running);
        var sprint = (await api.GetEventsAsync(Seed.Competition)).Single(e => e.Id == Seed.Sprint100);
        Assert.Equal([(Seed.Sprint100Heat1, 1, "Heats"), (Seed.Sprint100Heat2, 1, "Heats")],
            sprint.Heats.Select(h => (h.HeatId, h.RoundNumber, h.RoundName)));
        Assert.All(sprint.Heats, h => Assert.Equal(HeatStatus.Ready, h.Status));

        Assert.Contains(await api.GetEntryLogAsync(Seed.Competition), r => r is { Athlete: "Oskar Ots", Action: "Removed", Club: "Põhja KJK" });
        await api.MarkEntryLogReadAsync(Seed.Competition);
        // After marking the log read, no entry is flagged New.
        Assert.DoesNotContain(await api.GetEntryLogAsync(Seed.Competition), r => r.New);
    }

    [Fact]
    public async Task A_start_list_makes_heats_from_the_entries_and_the_events_show_them()
    {
        var api = await server.SignedInAsync();

        await api.GenerateStartListAsync(Seed.Sprint200);

        // Eight entries in six lanes: two heats.
        var heats = (await api.GetEventsAsync(Seed.Competition)).Single(e => e.Id == Seed.Sprint200).Heats;
        // Eight entries in six lanes need two heats (8 / 6 rounded up), numbered 1 and 2.
        Assert.Equal([1, 2], heats.Select(h => h.Number));
        Assert.All(heats, h => Assert.Equal(HeatStatus.Ready, h.Status));
    }
}
