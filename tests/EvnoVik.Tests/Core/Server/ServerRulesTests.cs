/*
 * Checks that a broken domain rule comes back as an ApiException with status 409 and the rule's
 * text as Message, using a start-list request for an event whose flight has already started.
 */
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
}
