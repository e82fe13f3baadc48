using EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Tests.Core.Server;

[Collection(ServerCollection.Name)]
public class ServerRulesTests(ServerFixture server)
{
    [Fact]
    public async Task A_broken_domain_rule_answers_409_with_the_rule_as_the_message()
    {
        var api = await server.SignedInAsync();

        // The long jump flight is under way.
        var ex = await Assert.ThrowsAsync<ApiException>(() => api.GenerateStartListAsync(Seed.LongJump));

        Assert.Equal(409, ex.StatusCode);
        Assert.Equal("The heat has already started; its athletes cannot be changed.", ex.Message);
    }

    [Fact]
    public async Task A_repeated_Idempotency_Key_is_answered_without_applying_the_write_again()
    {
        var http = await server.SignedInHttpAsync();
        var api = new EvnoVikApiClient(http);
        var key = Guid.NewGuid().ToString();
        async Task<IEnumerable<Guid>> Send()
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, $"api/competition-events/{Seed.Sprint200}/start-list?seed=true");
            request.Headers.Add("Idempotency-Key", key);
            (await http.SendAsync(request)).EnsureSuccessStatusCode();
            return (await api.GetEventsAsync(Seed.Competition)).Single(e => e.Id == Seed.Sprint200).Heats.Select(h => h.HeatId).ToList();
        }

        // A second start list would make new heats.
        Assert.Equal(await Send(), await Send());
    }
}
