/*
 * Sends the call room's calls to the server's web API over the given HttpClient. Login and the
 * competition list go through an EvnoVikApiClient built on that same HttpClient. The call-room
 * calls go through SendAsync, except reopen, which sends a bare request. Each call checks the
 * status with EnsureSuccessAsync before it reads any body, and the relative URLs rely on the
 * HttpClient's base address.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Desktop.Core.CallRoom;

/// <summary>
/// The call room over the network: the server's web API, signed in through the API client's login.
/// </summary>
public sealed class CallRoomClient(HttpClient http) : ICallRoomSource
{
    /// <summary>
    /// The Web defaults give camelCase names matched without regard to case. The string enum
    /// converter accepts enums sent as their names as well as numbers.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };
    /// <summary>
    /// Shares the injected HttpClient, so the login and competition calls use the same client as
    /// the call-room calls.
    /// </summary>
    private readonly EvnoVikApiClient _api = new(http);

    public Task<UserSession> LoginAsync(string userName, string password, CancellationToken ct = default) =>
        _api.LoginAsync(userName, password, ct);

    public Task<IReadOnlyList<CompetitionInfo>> CompetitionsAsync(CancellationToken ct = default) =>
        _api.GetCompetitionsAsync(ct);

    /// <summary>
    /// The response is read as a List, and awaiting it lets that List be returned as the read-only
    /// list the interface declares.
    /// </summary>
    public async Task<IReadOnlyList<CallRoomHeatInfo>> HeatsAsync(Guid competitionId, CancellationToken ct = default) =>
        await SendAsync<List<CallRoomHeatInfo>>(HttpMethod.Get, $"api/competitions/{competitionId}/call-room", ct);
    public Task<CallRoomInfo> GetAsync(Guid heatId, CancellationToken ct = default) =>
        SendAsync<CallRoomInfo>(HttpMethod.Get, $"api/heats/{heatId}/call-room", ct);
    public Task<CallRoomInfo> OpenAsync(Guid heatId, CancellationToken ct = default) =>
        SendAsync<CallRoomInfo>(HttpMethod.Post, $"api/heats/{heatId}/call-room/open", ct);

    // The server's {heatAthleteId} is the heat athlete, not the athlete: the room rows carry it for this.
    public Task ToggleAsync(Guid heatAthleteId, CancellationToken ct = default) =>
        SendAsync<JsonElement>(HttpMethod.Post, $"api/heat-athletes/{heatAthleteId}/call-room/toggle", ct);

    public async Task<int> CloseAsync(Guid heatId, CancellationToken ct = default)
    {
        // The DNE count the call room closed with.
        var body = await SendAsync<JsonElement>(
            HttpMethod.Post,
            $"api/heats/{heatId}/call-room/close",
            ct
        );
        // This throws if the body has no "dne" property or its value is not an int; for example,
        // {"dne": 3} returns 3.
        return body.GetProperty("dne").GetInt32();
    }

    public async Task ReopenAsync(Guid heatId, CancellationToken ct = default)
    {
        // Sent directly, not through SendAsync, because reopen's response body is not read.
        using var response = await http.SendAsync(
            new HttpRequestMessage(HttpMethod.Post, $"api/heats/{heatId}/call-room/reopen"),
            ct
        );
        await EvnoVikApiClient.EnsureSuccessAsync(response, ct);
    }

    private async Task<T> SendAsync<T>(HttpMethod method, string url, CancellationToken ct)
    {
        using var response = await http.SendAsync(new HttpRequestMessage(method, url), ct);
        await EvnoVikApiClient.EnsureSuccessAsync(response, ct);
        // A body of JSON null becomes an ApiException with the status code; a JsonElement result
        // is never null, so it passes through.
        return await response.Content.ReadFromJsonAsync<T>(Json, ct)
            ?? throw new ApiException("The server sent nothing.", (int)response.StatusCode);
    }
}
