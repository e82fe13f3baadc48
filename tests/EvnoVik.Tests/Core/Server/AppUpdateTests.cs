/*
 * Checks AppUpdates.NewerAsync against the version the test server advertises. An older local
 * version gets a notice whose Url points under the server's downloads path and whose Message names
 * the newer version. An equal version, or an address with no server, gets null instead of an
 * error.
 */
using EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Tests.Core.Server;

[Collection(ServerCollection.Name)]
public class AppUpdateTests(ServerFixture server)
{
    [Fact]
    public async Task A_newer_version_gives_the_notice_and_link_while_the_same_one_or_no_server_gives_none()
    {
        var url = server.Address.ToString();

        var newer = await AppUpdates.NewerAsync(url, "cis", "CIS", "2026.5.1.900");

        Assert.Equal(new Uri(server.Address, "downloads/cis-2026.6.1.1200.zip").ToString(), newer?.Url);
        Assert.Contains("2026.6.1.1200", newer?.Message);
        Assert.Null(await AppUpdates.NewerAsync(url, "cis", "CIS", "2026.6.1.1200"));
        // Nothing listens on loopback port 1, and the check returns null instead of throwing.
        Assert.Null(await AppUpdates.NewerAsync("http://127.0.0.1:1", "cis", "CIS", "2026.5.1.900"));
        Assert.Equal("2026.6.1.1200", (await new EvnoVikApiClient(server.NewHttp()).GetResultsAppVersionAsync())?.Version);
    }
}
