/*
 * Tests the offline path, where OfflineAwareApi wraps an API client and an OfflineQueue kept in a
 * JSON file. When the wrapped client cannot be reached, writes are queued with an id and reads
 * throw. A new queue on the same file reads those writes back, Recall returns the heat last
 * fetched online, and OfflineHeatView lays the pending operations over it and ranks again.
 * FlushAsync replays the queue through a signed-in client and stops when sign-in is required.
 * Saves the server refuses go to Rejected, and the server ignores an operation id it has already
 * applied.
 */
using System.Net;
using System.Net.Sockets;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Offline;

namespace EvnoVik.Tests.Core.Offline;

/// <summary>The offline desk: OfflineAwareApi around EvnoVikApiClient, with OfflineQueue on a FileOperationStore.</summary>
[Collection(ServerCollection.Name)]
public class OfflineQueueTests(ServerFixture server) : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own temp folder, which
    /// Dispose removes with everything in it.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory("evnovik-queue").FullName;

    /// <summary>
    /// A new name is made on every call, so two queues share a file only when a test passes the
    /// same path to both.
    /// </summary>
    private string QueueFile() => Path.Combine(folder, $"queue-{Guid.NewGuid():N}.json");

    public void Dispose() => Directory.Delete(folder, recursive: true);

    /// <summary>A loopback port nobody listens on.</summary>
    private static EvnoVikApiClient Unreachable()
    {
        // Port 0 makes the OS pick a free port. The listener stops right away, so nothing answers
        // there and calls through this client fail.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return new(new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/") });
    }

    /// <summary>
    /// Every operation the desk queues carries the user name "secretary", and the desk runs on the
    /// system clock.
    /// </summary>
    private static OfflineAwareApi Desk(IEvnoVikApi api, OfflineQueue queue) => new(api, queue, () => "secretary", TimeProvider.System);

    [Fact]
    public async Task Saves_while_unreachable_are_queued_kept_over_a_restart_and_laid_over_the_last_known_heats()
    {
        var file = QueueFile();
        // The online desk fetches the three heats first, and these are what Recall later returns.
        // The offline desk below uses the same file.
        var online = Desk(await server.SignedInAsync(), new OfflineQueue(new FileOperationStore(file)));
        var track = await online.GetTrackHeatAsync(Seed.OfflineTrackHeat);
        var field = await online.GetFieldHeatAsync(Seed.OfflineFieldHeat);
        var vertical = await online.GetVerticalHeatAsync(Seed.OfflineVerticalHeat);
        Guid Runner(string bib) => track.Athletes.Single(a => a.Bib == bib).HeatAthleteId;

        var offline = Desk(Unreachable(), new OfflineQueue(new FileOperationStore(file)));
        var retry = Guid.NewGuid();
        // The explicit id lets the test check that the first pending operation keeps it after a
        // restart.
        await offline.SubmitTrackResultAsync(Seed.OfflineTrackHeat, Runner("101"), 15_610, null, null, retry);
        await offline.SubmitTrackResultAsync(Seed.OfflineTrackHeat, Runner("102"), 15_530, null, null);
        await offline.SetParticipationStatusAsync(Seed.OfflineTrackHeat, Runner("103"), ParticipationStatus.Dns, "ill");
        await offline.SubmitFieldAttemptAsync(Seed.OfflineFieldHeat, field.Athletes.Single(a => a.Bib == "101").HeatAthleteId, 1, FieldAttemptOutcome.Valid, 735, 0.5m);
        await offline.SubmitVerticalAttemptAsync(Seed.OfflineVerticalHeat, vertical.Athletes.Single(a => a.Bib == "101").HeatAthleteId, 150, VerticalAttemptOutcome.Cleared);
        // Reads are not queued, so with the server unreachable the read throws.
        await Assert.ThrowsAsync<HttpRequestException>(() => offline.GetTrackHeatAsync(Seed.OfflineTrackHeat));

        // A restart reads the queue back; the desk lays it over the heats it last saw, ranked again.
        var restarted = new OfflineQueue(new FileOperationStore(file));
        // All five writes are read back in the order they were queued, the first still carrying
        // the given id.
        Assert.Equal((5, retry), (restarted.Pending.Count, restarted.Pending[0].Id));
        // Recall's key is "heat-" followed by the heat id in N format.
        var shownTrack = OfflineHeatView.Track(restarted.Recall<TrackHeatInfo>($"heat-{Seed.OfflineTrackHeat:N}")!, restarted.Pending);
        // 15 530 ms is faster than 15 610 ms, so 102 ranks 1 and 101 ranks 2, while the DNS row
        // shows no time.
        Assert.Equal(["101 15610 2", "102 15530 1", "103 Dns"], shownTrack.Athletes.Where(a => a.Bib != "104")
            .Select(a => a.ParticipationStatus == ParticipationStatus.Dns ? $"{a.Bib} Dns" : $"{a.Bib} {a.DisplayTimeMilliseconds} {a.Rank}"));
        // A runner put out after their time takes no place, and pushes nobody down.
        var outAfterTime = OfflineHeatView.Track(shownTrack, [restarted.Pending[2] with { HeatAthleteId = Runner("102"), Status = ParticipationStatus.Dq }]);
        Assert.Equal([1, null], outAfterTime.Athletes.Where(a => a.Bib is "101" or "102").Select(a => a.Rank));
        var shownField = OfflineHeatView.Field(restarted.Recall<FieldHeatInfo>($"heat-{Seed.OfflineFieldHeat:N}")!, restarted.Pending)
            .Athletes.Single(a => a.Bib == "101");
        // The queued valid attempt of 735 cm becomes the best mark and ranks 1.
        Assert.Equal((735, 1), (shownField.BestDistanceCentimetres!.Value, shownField.Rank!.Value));
        var shownVertical = OfflineHeatView.Vertical(restarted.Recall<VerticalHeatInfo>($"heat-{Seed.OfflineVerticalHeat:N}")!, restarted.Pending)
            .Athletes.Single(a => a.Bib == "101");
        // The queued cleared height of 150 cm becomes the best height and ranks 1.
        Assert.Equal((150, 1), (shownVertical.BestHeightCentimetres!.Value, shownVertical.Rank!.Value));
    }

    [Fact]
    public async Task Flush_replays_in_order_once_per_key_rejects_a_refused_save_and_stops_at_401()
    {
        var api = await server.SignedInAsync();
        // Athlete ids are looked up online before the desk is switched to the unreachable client.
        var runner = (await api.GetTrackHeatAsync(Seed.OfflineTrackHeat)).Athletes.Single(a => a.Bib == "104").HeatAthleteId;
        var jumper = (await api.GetVerticalHeatAsync(Seed.OfflineVerticalHeat)).Athletes.Single(a => a.Bib == "102").HeatAthleteId;
        var thrower = (await api.GetFieldHeatAsync(Seed.OfflineFieldHeat)).Athletes.Single(a => a.Bib == "102").HeatAthleteId;
        var queue = new OfflineQueue(new FileOperationStore(QueueFile()));
        var offline = Desk(Unreachable(), queue);
        await offline.SubmitTrackResultAsync(Seed.OfflineTrackHeat, runner, 17_000, null, null);
        // Attempt number 0 is queued as given, and the server refuses it only when the queue is
        // flushed.
        await offline.SubmitFieldAttemptAsync(Seed.OfflineFieldHeat, thrower, 0, FieldAttemptOutcome.Valid, 700, null);
        await offline.SubmitVerticalAttemptAsync(Seed.OfflineVerticalHeat, jumper, 150, VerticalAttemptOutcome.Failed);
        // The last queued operation is the vertical attempt, and its id is sent again at the end
        // of the test.
        var jump = queue.Pending[^1];

        // Without a session the flush stops and keeps everything.
        Assert.Equal(FlushResult.SignInRequired, await queue.FlushAsync(new EvnoVikApiClient(server.NewHttp())));
        // The flush stops without a session and leaves all three operations queued.
        Assert.Equal(3, queue.Pending.Count);

        // With a session all three operations replay. The refused one moves to Rejected with the
        // server's message, and the other two are applied.
        Assert.Equal(FlushResult.Completed, await queue.FlushAsync(api));
        Assert.Empty(queue.Pending);
        Assert.Equal("Attempt number must be greater than zero.", Assert.Single(queue.Rejected).Error);
        Assert.Equal(17_000, (await api.GetTrackHeatAsync(Seed.OfflineTrackHeat)).Athletes.Single(a => a.Bib == "104").DisplayTimeMilliseconds);

        // The same operation sent again is answered but not applied twice.
        await api.SubmitVerticalAttemptAsync(Seed.OfflineVerticalHeat, jumper, 150, VerticalAttemptOutcome.Failed, jump.Id);
        Assert.Single((await api.GetVerticalHeatAsync(Seed.OfflineVerticalHeat)).Athletes.Single(a => a.Bib == "102").Attempts);
    }
}
