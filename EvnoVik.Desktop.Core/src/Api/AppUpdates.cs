using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using EvnoVik.Desktop.Core.Localization;

namespace EvnoVik.Desktop.Core.Api;

/// <summary>The version a desktop app shows, and the check that it is told — when it starts — that there is a newer one.</summary>
public static class AppUpdates
{
    /// <summary>The version to show: the informational version without its build metadata, e.g. "2026.11.20.1655".</summary>
    public static string? CurrentVersion(Assembly assembly) =>
        assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion?.Split('+')[0];

    /// <summary>
    /// The notice about a newer version of the app when the server offers one — the text and the page to download
    /// it from — or null when it is up to date, unknown, or the server is unreachable.
    /// </summary>
    public static async Task<(string Message, string Url)?> NewerAsync(string server, string app,
        string title, string? current, CancellationToken ct = default)
    {
        // A build with no proper version (an old date, or none) says nothing.
        if (!Version.TryParse(current, out var mine) || mine.Major < 2000 || string.IsNullOrWhiteSpace(server)) return null;
        try
        {
            // The request path and the download link both resolve against this root.
            var root = ServerAddress.Parse(server);
            // Each check gets a new client, disposed on return. A timeout after ten seconds raises
            // TaskCanceledException, which ends as null below.
            using var http = new HttpClient { BaseAddress = root, Timeout = TimeSpan.FromSeconds(10) };
            var info = await http.GetFromJsonAsync<VersionInfo>($"api/app-version/{app}", ct);
            // Only a strictly newer version counts. Version compares each part as a number, so
            // 2026.11.20.1655 beats 2026.11.20.900.
            if (info is null || !Version.TryParse(info.Version, out var offered) || offered <= mine) return null;
            // An absolute Url from the server is kept as it is; a relative one resolves against
            // the server root.
            return (
                Loc.F("A newer version of {0} is on the server: {1} (this one is {2}).", title, info.Version, mine),
                new Uri(root, info.Url).ToString());
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException or UriFormatException or FormatException)
        {
            // No server or no network: no notice — and nothing dramatic for it.
            return null;
        }
    }

    // The server reads more, but these are the only things used here.
    private sealed record VersionInfo(string Version, string Url, long Bytes);
}
