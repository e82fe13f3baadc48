/*
 * Joins a competition's live channel with RealtimeClient and makes a write through the signed-in
 * API. It then checks that exactly one message arrives, the one sent before LeaveAsync. The
 * receive handler may run on another thread, so it updates the counter with Interlocked and
 * completes a TaskCompletionSource for the test to await.
 */
using EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Tests.Core.Server;

[Collection(ServerCollection.Name)]
public class RealtimeTests(ServerFixture server)
{
    [Fact]
    public async Task A_write_to_the_joined_competition_arrives_and_none_after_leaving()
    {
        var api = await server.SignedInAsync();
        await using var realtime = new RealtimeClient(server.Address);
        var count = 0;
        // RunContinuationsAsynchronously keeps the test's continuation off the handler's thread.
        var first = new TaskCompletionSource<RealtimeMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        realtime.MessageReceived += m => { Interlocked.Increment(ref count); first.TrySetResult(m); };

        await realtime.JoinAsync(Seed.Competition);
        await api.MarkEntryLogReadAsync(Seed.Competition);
        var message = await first.Task.WaitAsync(TimeSpan.FromSeconds(5));
        await realtime.LeaveAsync();
        await api.MarkEntryLogReadAsync(Seed.Competition);
        // The pause gives any message sent after leaving time to arrive before the count is
        // checked.
        await Task.Delay(300);

        Assert.Equal(("EntryLogRead", Seed.Competition), (message.Type, message.CompetitionId));
        Assert.Equal(1, count);
    }
}
