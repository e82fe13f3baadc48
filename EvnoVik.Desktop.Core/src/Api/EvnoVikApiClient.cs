/*
 * Wraps the server's HTTP API as typed async calls over one injected HttpClient, whose BaseAddress
 * resolves each relative path such as "api/heats/{id}". LoginAsync posts the credentials and
 * stores the returned bearer token in the client's default headers, so later calls carry it; calls
 * made before a login go without one. Most commands go through SendAsync, which serialises an
 * optional body with the shared Json options and adds an Idempotency-Key header when an operation
 * id is given. Reads go through GetAsync. Calls that send raw bytes or read partial answers build
 * their requests themselves. Responses are checked by EnsureSuccessAsync, which turns a failure
 * status into an ApiException.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvnoVik.Desktop.Core.Localization;

namespace EvnoVik.Desktop.Core.Api;

/// <summary>Talks to the 8 Lanes server over HTTP — logs in once and keeps the token.</summary>
public sealed class EvnoVikApiClient : IEvnoVikApi
{
    // How the wire format spells things: camelCase names and enums as their names.
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// The single client every call goes through. LoginAsync writes the token into its
    /// DefaultRequestHeaders, so the token reaches any other code that holds the same HttpClient
    /// instance.
    /// </summary>
    private HttpClient http;

    /// <summary>
    /// The HttpClient needs a BaseAddress, because every path here is relative and HttpClient
    /// cannot send a relative URI without one.
    /// </summary>
    public EvnoVikApiClient(HttpClient http)
    {
        this.http = http;
    }

    /// <summary>
    /// Posts the user name and password as a camelCase JSON object. On success it keeps the access
    /// token for later calls and returns only the user-facing part of the answer. A failure status
    /// throws through EnsureSuccessAsync before any token is stored.
    /// </summary>
    public async Task<UserSession> LoginAsync(string userName, string password, CancellationToken ct = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, "api/auth/login")
        {
            Content = JsonContent.Create(new { userName, password }, options: Json),
        };

        using var response = await http.SendAsync(request, ct);
        await EnsureSuccessAsync(response, ct);

        // A literal JSON null body deserialises to null and becomes an ApiException carrying the
        // success status, for example 200.
        var body = await response.Content.ReadFromJsonAsync<LoginResponse>(Json, ct)
            ?? throw new ApiException(Loc.T("The server returned an empty response."), (int)response.StatusCode);

        // Every call after this carries the token.
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", body.AccessToken);

        // ExpiresAt is read from the response but is not part of the returned session.
        return new UserSession(body.UserName, body.DisplayName, body.Roles);
    }

    /// <summary>
    /// Awaiting turns the deserialised List into the read-only list the interface promises; the
    /// same pattern is used for the other list reads.
    /// </summary>
    public async Task<IReadOnlyList<CompetitionInfo>> GetCompetitionsAsync(CancellationToken ct = default) =>
        await GetAsync<List<CompetitionInfo>>("api/competitions", ct);

    public async Task<IReadOnlyList<EntryLogRow>> GetEntryLogAsync(Guid competitionId, CancellationToken ct = default) =>
        await GetAsync<List<EntryLogRow>>($"api/competitions/{competitionId}/entry-log", ct);

    /// <summary>
    /// A null body and a null operation id send a bare POST with no content and no Idempotency-Key
    /// header.
    /// </summary>
    public Task MarkEntryLogReadAsync(Guid competitionId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/competitions/{competitionId}/entry-log/read", null, null, ct);

    /// <summary>
    /// The query always asks for seed=true; the caller cannot turn it off.
    /// </summary>
    public Task GenerateStartListAsync(Guid competitionEventId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/competition-events/{competitionEventId}/start-list?seed=true", null, null, ct);

    /// <summary>
    /// This read does not go through GetAsync. A 404 is answered with null instead of an exception,
    /// so callers can tell a missing resource apart from a failure.
    /// </summary>
    public async Task<ResultsAppVersion?> GetResultsAppVersionAsync(CancellationToken ct = default)
    {
        using var response = await http.GetAsync("api/results-app", ct);
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadFromJsonAsync<ResultsAppVersion>(Json, ct);
    }

    /// <summary>
    /// Exposes the address the relative paths are resolved against, taken straight from the
    /// HttpClient.
    /// </summary>
    public System.Uri? BaseAddress => http.BaseAddress;

    public async Task<IReadOnlyList<CompetitionEventInfo>> GetEventsAsync(Guid competitionId, CancellationToken ct = default) =>
        await GetAsync<List<CompetitionEventInfo>>($"api/competitions/{competitionId}/events", ct);

    public Task<TrackHeatInfo> GetTrackHeatAsync(Guid heatId, CancellationToken ct = default) =>
        GetAsync<TrackHeatInfo>($"api/heats/{heatId}", ct);

    public Task<RelayRunnersInfo> GetRelayRunnersAsync(Guid heatId, CancellationToken ct = default) =>
        GetAsync<RelayRunnersInfo>($"api/heats/{heatId}/runners", ct);

    /// <summary>
    /// athleteIds is a list of nullable ids. A null entry is sent as JSON null inside the array,
    /// keeping the positions of the other ids.
    /// </summary>
    public Task SetRelayRunnersAsync(Guid heatId, Guid heatAthleteId, IReadOnlyList<Guid?> athleteIds, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, $"api/heats/{heatId}/athletes/{heatAthleteId}/runners", new { athleteIds }, null, ct);

    public Task StartHeatAsync(Guid heatId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/heats/{heatId}/start", null, null, ct);

    /// <summary>
    /// The body always includes resultMilliseconds as an explicit null next to the display time.
    /// source, finishOrder and wind are also written as null when not given. A given operationId
    /// becomes the Idempotency-Key header, so a repeat with the same id carries the same key.
    /// </summary>
    public Task SubmitTrackResultAsync(
        Guid heatId,
        Guid heatAthleteId,
        long displayTimeMilliseconds,
        int? finishOrder,
        decimal? wind,
        Guid? operationId = null,
        CancellationToken ct = default,
        string? source = null) =>
        SendAsync(
            HttpMethod.Put,
            $"api/heats/{heatId}/results",
            new { heatAthleteId, displayTimeMilliseconds, resultMilliseconds = (long?)null, finishOrder, wind, source },
            operationId,
            ct);

    /// <summary>
    /// All values travel in the path and query, with no body. A null elapsedMs gives an empty
    /// "elapsedMs=" and a null wind gives an empty "wind=". Only wind is URI-escaped.
    /// </summary>
    public Task TeleClockAsync(Guid competitionId, string channel, string command, long? elapsedMs = null, string? wind = null, CancellationToken ct = default) =>
        SendAsync(
            HttpMethod.Post,
            $"api/competitions/{competitionId}/tele/{channel}/clock/{command}?elapsedMs={elapsedMs}&wind={Uri.EscapeDataString(wind ?? string.Empty)}",
            null,
            null,
            ct);

    /// <summary>
    /// Sends the picture bytes as they are; the Json options are not involved.
    /// </summary>
    public async Task SetPhotoFinishAsync(Guid heatId, byte[] picture, CancellationToken ct = default)
    {
        // The body is the raw picture — not a document a model could be bound from.
        using var request = new HttpRequestMessage(HttpMethod.Put, $"api/heats/{heatId}/photo-finish")
        {
            Content = new ByteArrayContent(picture),
        };
        // The content type is set on the content headers after construction, because
        // ByteArrayContent sets none by itself.
        request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");

        using var response = await http.SendAsync(request, ct);
        await EnsureSuccessAsync(response, ct);
    }

    public Task SetReactionTimesAsync(Guid heatId, IReadOnlyList<ReactionTimeInfo> reactionTimes, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, $"api/heats/{heatId}/reaction-times", new { reactionTimes }, null, ct);

    public Task SetParticipationStatusAsync(
        Guid heatId,
        Guid heatAthleteId,
        ParticipationStatus status,
        string? reason = null,
        Guid? operationId = null,
        CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, $"api/heats/{heatId}/athletes/{heatAthleteId}/status", new { status, reason }, operationId, ct);

    public Task CloseHeatAsync(Guid heatId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/heats/{heatId}/close", null, null, ct);

    public Task SetOutOfCompetitionAsync(Guid heatId, Guid heatAthleteId, bool outOfCompetition, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, $"api/heats/{heatId}/athletes/{heatAthleteId}/out-of-competition", new { outOfCompetition }, null, ct);

    public Task ReopenHeatAsync(Guid heatId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/heats/{heatId}/reopen", null, null, ct);

    public Task ClearTrackResultAsync(Guid heatId, Guid heatAthleteId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Delete, $"api/heats/{heatId}/athletes/{heatAthleteId}/result", null, null, ct);

    public Task RemoveFieldAttemptAsync(Guid heatId, Guid heatAthleteId, int attemptNumber, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Delete, $"api/heats/{heatId}/field/athletes/{heatAthleteId}/attempts/{attemptNumber}", null, null, ct);

    public Task RemoveLastVerticalAttemptAsync(Guid heatId, Guid heatAthleteId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Delete, $"api/heats/{heatId}/vertical/athletes/{heatAthleteId}/attempts/last", null, null, ct);

    /// <summary>
    /// Returns the file as raw bytes, not JSON. Its path is outside the "api/" prefix the other
    /// calls use.
    /// </summary>
    public async Task<byte[]> GetLynxFileAsync(Guid competitionId, string file, DateOnly? date = null, CancellationToken ct = default)
    {
        // Builds the optional query. A date formats as year-month-day with dashes, and a null date
        // leaves the query empty.
        string query = date is { } d ? $"?date={d:yyyy-MM-dd}" : string.Empty;
        using var response = await http.GetAsync($"finishlynx/{competitionId}/{file}{query}", ct);
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadAsByteArrayAsync(ct);
    }

    /// <summary>
    /// Reads the clock state without GetAsync, so an empty JSON body is returned as-is instead of
    /// raising the empty-response ApiException.
    /// </summary>
    public async Task<AttemptClockStateInfo> GetAttemptClockAsync(Guid heatId, CancellationToken ct = default)
    {
        using var response = await http.GetAsync($"api/heats/{heatId}/attempt-clock", ct);
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadFromJsonAsync<AttemptClockStateInfo>(Json, ct);
    }

    public async Task<AttemptClockStateInfo> StartAttemptClockAsync(Guid heatId, int? seconds = null, CancellationToken ct = default)
    {
        // The seconds value goes in the query only when given. For example, 60 gives
        // "/start?seconds=60", and null posts to "/start" with no query.
        string query = seconds is { } s ? $"?seconds={s}" : string.Empty;
        // Posts with null content. The server answers with the clock state after the change, which
        // is deserialised and returned.
        using var response = await http.PostAsync($"api/heats/{heatId}/attempt-clock/start{query}", content: null, ct);
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadFromJsonAsync<AttemptClockStateInfo>(Json, ct);
    }

    public async Task<AttemptClockStateInfo> StopAttemptClockAsync(Guid heatId, CancellationToken ct = default)
    {
        using var response = await http.PostAsync($"api/heats/{heatId}/attempt-clock/stop", content: null, ct);
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadFromJsonAsync<AttemptClockStateInfo>(Json, ct);
    }

    /// <summary>
    /// Uploads JPEG bytes under a file name. The name is URI-escaped, so "a b.jpg" travels as
    /// "a%20b.jpg" in the path.
    /// </summary>
    public async Task SendTakeoffImageAsync(Guid competitionId, string fileName, byte[] picture, CancellationToken ct = default)
    {
        using var request = new HttpRequestMessage(
            HttpMethod.Put,
            $"api/competitions/{competitionId}/takeoff-images/{Uri.EscapeDataString(fileName)}")
        {
            Content = new ByteArrayContent(picture),
        };
        // The content type is declared as image/jpeg whatever the bytes actually hold.
        request.Content.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");

        using var response = await http.SendAsync(request, ct);
        await EnsureSuccessAsync(response, ct);
    }

    /// <summary>
    /// Toggles the named mark with a bodyless POST and reports the resulting state.
    /// </summary>
    public async Task<bool> ToggleMarkAsync(Guid heatId, Guid heatAthleteId, string mark, CancellationToken ct = default)
    {
        using var response = await http.PostAsync($"api/heats/{heatId}/athletes/{heatAthleteId}/marks/{mark}/toggle", content: null, ct);
        await EnsureSuccessAsync(response, ct);

        // The response says which bit is now on.
        var body = await response.Content.ReadFromJsonAsync<JsonElement>(ct);
        // A response without an "on" property yields false. A present "on" must be a JSON boolean,
        // since GetBoolean throws on any other kind.
        return body.TryGetProperty("on", out var on) && on.GetBoolean();
    }

    /// <summary>
    /// PostAsJsonAsync serialises the note with its own defaults, not the Json options field. The
    /// note is still sent as a camelCase "note" property.
    /// </summary>
    public async Task GiveRedCardAsync(Guid heatId, Guid heatAthleteId, string note, CancellationToken ct = default)
    {
        using var response = await http.PostAsJsonAsync($"api/heats/{heatId}/athletes/{heatAthleteId}/red-card", new { note }, ct);
        await EnsureSuccessAsync(response, ct);
    }

    /// <summary>
    /// Unlike the other bodyless POSTs, this one reads a FalseStartInfo back and treats a null body
    /// as an empty-response error.
    /// </summary>
    public async Task<FalseStartInfo> FalseStartAsync(Guid heatId, Guid heatAthleteId, CancellationToken ct = default)
    {
        using var response = await http.PostAsync($"api/heats/{heatId}/athletes/{heatAthleteId}/false-start", content: null, ct);
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadFromJsonAsync<FalseStartInfo>(Json, ct)
            ?? throw new ApiException(Loc.T("The server returned an empty response."), (int)response.StatusCode);
    }

    /// <summary>
    /// Returns the yellow-card count from the response.
    /// </summary>
    public async Task<int> GiveYellowCardAsync(Guid heatId, Guid heatAthleteId, string note, CancellationToken ct = default)
    {
        using var response = await http.PostAsJsonAsync($"api/heats/{heatId}/athletes/{heatAthleteId}/yellow-card", new { note }, ct);
        await EnsureSuccessAsync(response, ct);

        var body = await response.Content.ReadFromJsonAsync<JsonElement>(ct);
        // A missing "yellowCards" property gives 0; otherwise it must be a JSON number that fits
        // an int.
        return body.TryGetProperty("yellowCards", out var yellowCards) ? yellowCards.GetInt32() : 0;
    }

    /// <summary>
    /// Same body as SetOutOfCompetitionAsync, but posted under the "field" path segment;
    /// SetVerticalOutOfCompetitionAsync below does the same with "vertical".
    /// </summary>
    public Task SetFieldOutOfCompetitionAsync(Guid heatId, Guid heatAthleteId, bool outOfCompetition, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, $"api/heats/{heatId}/field/athletes/{heatAthleteId}/out-of-competition", new { outOfCompetition }, null, ct);

    public Task SetVerticalOutOfCompetitionAsync(Guid heatId, Guid heatAthleteId, bool outOfCompetition, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, $"api/heats/{heatId}/vertical/athletes/{heatAthleteId}/out-of-competition", new { outOfCompetition }, null, ct);

    public Task MarkResultsCheckedAsync(Guid heatId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/heats/{heatId}/results/checked", null, null, ct);

    public Task MarkResultsOfficialAsync(Guid heatId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/heats/{heatId}/results/official", null, null, ct);

    /// <summary>
    /// The track, field and vertical reads of one heat differ only in path suffix and in the type
    /// the JSON is bound to.
    /// </summary>
    public Task<FieldHeatInfo> GetFieldHeatAsync(Guid heatId, CancellationToken ct = default) =>
        GetAsync<FieldHeatInfo>($"api/heats/{heatId}/field", ct);

    /// <summary>
    /// outcome is sent as its enum name because of the string enum converter. A null
    /// distanceCentimetres or wind is written as an explicit JSON null.
    /// </summary>
    public Task SubmitFieldAttemptAsync(
        Guid heatId,
        Guid heatAthleteId,
        int attemptNumber,
        FieldAttemptOutcome outcome,
        int? distanceCentimetres,
        decimal? wind,
        Guid? operationId = null,
        CancellationToken ct = default) =>
        SendAsync(
            HttpMethod.Put,
            $"api/heats/{heatId}/field/attempts",
            new { heatAthleteId, attemptNumber, outcome, distanceCentimetres, wind },
            operationId,
            ct);

    public Task SetFieldParticipationStatusAsync(
        Guid heatId,
        Guid heatAthleteId,
        ParticipationStatus status,
        string? reason = null,
        Guid? operationId = null,
        CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, $"api/heats/{heatId}/field/athletes/{heatAthleteId}/status", new { status, reason }, operationId, ct);

    public Task CloseFieldHeatAsync(Guid heatId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/heats/{heatId}/field/close", null, null, ct);

    public Task<VerticalHeatInfo> GetVerticalHeatAsync(Guid heatId, CancellationToken ct = default) =>
        GetAsync<VerticalHeatInfo>($"api/heats/{heatId}/vertical", ct);

    /// <summary>
    /// A vertical attempt is keyed by bar height, not by attempt number as field attempts are.
    /// </summary>
    public Task SubmitVerticalAttemptAsync(Guid heatId, Guid heatAthleteId, int heightCentimetres, VerticalAttemptOutcome outcome, Guid? operationId = null, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/heats/{heatId}/vertical/attempts", new { heatAthleteId, heightCentimetres, outcome }, operationId, ct);

    public Task SetVerticalParticipationStatusAsync(
        Guid heatId,
        Guid heatAthleteId,
        ParticipationStatus status,
        string? reason = null,
        Guid? operationId = null,
        CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, $"api/heats/{heatId}/vertical/athletes/{heatAthleteId}/status", new { status, reason }, operationId, ct);

    public Task CloseVerticalHeatAsync(Guid heatId, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/heats/{heatId}/vertical/close", null, null, ct);

    /// <summary>
    /// Starts a jump-off from the given height with the given step, both in whole centimetres.
    /// </summary>
    public Task StartJumpOffAsync(Guid heatId, int startHeightCentimetres, int stepCentimetres, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/heats/{heatId}/vertical/jump-off", new { startHeightCentimetres, stepCentimetres }, null, ct);

    /// <summary>
    /// Carries only the athlete and outcome; no height is sent from this side.
    /// </summary>
    public Task SubmitJumpOffAttemptAsync(Guid heatId, Guid heatAthleteId, VerticalAttemptOutcome outcome, Guid? operationId = null, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/heats/{heatId}/vertical/jump-off/attempts", new { heatAthleteId, outcome }, operationId, ct);

    public Task<HeatSettingsInfo> GetHeatSettingsAsync(Guid heatId, CancellationToken ct = default) =>
        GetAsync<HeatSettingsInfo>($"api/heats/{heatId}/settings", ct);

    /// <summary>
    /// A null height is sent as JSON null in the body.
    /// </summary>
    public Task SetBarAsync(Guid heatId, int? heightCentimetres, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, $"api/heats/{heatId}/vertical/bar", new { heightCentimetres }, null, ct);

    /// <summary>
    /// direction is passed through as a plain integer; no range is checked here.
    /// </summary>
    public Task MoveBarAsync(Guid heatId, int direction, int stepCentimetres, int? fromCentimetres, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/heats/{heatId}/vertical/bar/move", new { direction, stepCentimetres, fromCentimetres }, null, ct);

    /// <summary>
    /// Sends the whole list of heights at once under "heights", in the caller's order.
    /// </summary>
    public Task SetBarScheduleAsync(Guid heatId, IReadOnlyList<int> heights, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, $"api/heats/{heatId}/vertical/heights", new { heights }, null, ct);

    /// <summary>
    /// Wraps one athlete in a single-element initialHeights array, for example
    /// {"initialHeights":[{"heatAthleteId":…,"heightCentimetres":null}]} when the height is null.
    /// </summary>
    public Task SetInitialHeightAsync(Guid heatId, Guid heatAthleteId, int? heightCentimetres, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, $"api/heats/{heatId}/vertical/initial-heights",
            new { initialHeights = new[] { new { heatAthleteId, heightCentimetres } } }, null, ct);

    /// <summary>
    /// measured is a nullable bool, so true, false and JSON null are the three values the body can
    /// carry.
    /// </summary>
    public Task SetWindMeasuredAsync(Guid competitionEventId, bool? measured, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, $"api/competition-events/{competitionEventId}/wind", new { measured }, null, ct);

    /// <summary>
    /// The same HeatSettingsInfo type read by GetHeatSettingsAsync is sent back as the PUT body.
    /// </summary>
    public Task SetHeatSettingsAsync(Guid heatId, HeatSettingsInfo settings, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Put, $"api/heats/{heatId}/settings", settings, null, ct);

    public async Task<IReadOnlyList<RoundInfo>> GetRoundsAsync(Guid competitionEventId, CancellationToken ct = default) =>
        await GetAsync<List<RoundInfo>>($"api/competition-events/{competitionEventId}/rounds", ct);

    public Task<NextRoundProposalInfo> GetNextRoundAsync(Guid roundId, CancellationToken ct = default) =>
        GetAsync<NextRoundProposalInfo>($"api/rounds/{roundId}/next-round", ct);

    /// <summary>
    /// The three qualification values are nested under a "qualification" object. heatCount and name
    /// stay at the top level.
    /// </summary>
    public Task AddRoundAsync(Guid competitionEventId, int heatCount, string? name, int qualifiedByRank, int qualifiedByTime, int? normCentimetres, CancellationToken ct = default) =>
        SendAsync(HttpMethod.Post, $"api/competition-events/{competitionEventId}/rounds",
            new { heatCount, name, qualification = new { qualifiedByRank, qualifiedByTime, normCentimetres } }, null, ct);

    /// <summary>
    /// Posts the selected athletes with the draw flag, which defaults to false, and returns the
    /// proposal the server answers with. A null body throws the empty-response ApiException.
    /// </summary>
    public async Task<NextRoundProposalInfo> GenerateNextRoundAsync(
        Guid roundId, IReadOnlyList<NextRoundSelectionInfo> athletes, CancellationToken ct = default, bool draw = false)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, $"api/rounds/{roundId}/next-round")
        {
            Content = JsonContent.Create(new { athletes, draw }, options: Json),
        };
        using var response = await http.SendAsync(request, ct);
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadFromJsonAsync<NextRoundProposalInfo>(Json, ct)
            ?? throw new ApiException(Loc.T("The server returned an empty response."), (int)response.StatusCode);
    }

    /// <summary>
    /// Shared GET path: checks the status first, then binds the JSON with the Json options. Being
    /// internal, it can be reused by other types in the same assembly.
    /// </summary>
    internal async Task<T> GetAsync<T>(string url, CancellationToken ct)
    {
        using var response = await http.GetAsync(url, ct);
        await EnsureSuccessAsync(response, ct);
        // Only a literal null result is turned into an error. A body that cannot be bound to T
        // throws from the deserialiser instead.
        return await response.Content.ReadFromJsonAsync<T>(Json, ct)
            ?? throw new ApiException(Loc.T("The server returned an empty response."), (int)response.StatusCode);
    }

    /// <summary>
    /// Shared path for commands with no result. It builds the request, attaches the optional JSON
    /// body and optional idempotency key, sends it, and checks the status. The response body is not
    /// read.
    /// </summary>
    private async Task SendAsync(HttpMethod method, string url, object? body, Guid? operationId, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(method, url);

        // With a null body the request goes out with no content at all, not with an empty JSON
        // object.
        if (body is not null)
            request.Content = JsonContent.Create(body, options: Json);

        // The Guid is written in its default hyphenated form, so the same operationId always
        // produces the same header value.
        if (operationId is { } id)
            request.Headers.Add("Idempotency-Key", id.ToString());

        using var response = await http.SendAsync(request, ct);
        await EnsureSuccessAsync(response, ct);
    }

    /// <summary>
    /// Returns quietly for any 2xx status; otherwise it always throws an ApiException with the
    /// numeric status.
    /// </summary>
    internal static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken ct)
    {
        if (response.IsSuccessStatusCode)
            return;

        // Picks the fallback text. 401 and 403 get localised sentences, and any other status gets
        // the code and reason phrase, for example "500 Internal Server Error".
        var message = response.StatusCode switch
        {
            HttpStatusCode.Unauthorized => Loc.T("You are not signed in, or the session has expired. Connect again."),
            HttpStatusCode.Forbidden => Loc.T("Your account is not allowed to do this."),
            _ => $"{(int)response.StatusCode} {response.ReasonPhrase}",
        };

        try
        {
            // Only a JsonException is caught here. Any other failure while reading the error body
            // propagates instead of the ApiException.
            var problem = await response.Content.ReadFromJsonAsync<JsonElement>(Json, ct);
            // A problem object with a string "detail" replaces the fallback, even for 401 and 403.
            // A body that is valid JSON but not such an object keeps the fallback.
            if (problem.ValueKind == JsonValueKind.Object
                && problem.TryGetProperty("detail", out var detail)
                && detail.ValueKind == JsonValueKind.String)
            {
                // Starts from the default detail text, which may be swapped for the Estonian one
                // below.
                var text = detail.GetString();

                // When the interface is in Estonian and the server sent an Estonian text, that one is shown.
                if (Loc.Instance.Language == Loc.Estonian
                    && problem.TryGetProperty("detailEt", out var detailEt)
                    && detailEt.ValueKind == JsonValueKind.String
                    && !string.IsNullOrEmpty(detailEt.GetString()))
                    text = detailEt.GetString();

                // For example, in the Estonian interface a body with both "detail" and a non-empty
                // "detailEt" shows the detailEt text. With detailEt empty or absent, it shows
                // detail.
                message = text;
            }
        }
        catch (JsonException)
        {
            // A non-JSON error body is expected — keep the status-line text.
        }

        throw new ApiException(message, (int)response.StatusCode);
    }

    /// <summary>
    /// Bound from the login response with the Web defaults, so camelCase JSON names match these
    /// PascalCase parameters case-insensitively.
    /// </summary>
    private sealed record LoginResponse(
        string AccessToken,
        DateTimeOffset ExpiresAt,
        string UserName,
        string? DisplayName,
        IReadOnlyList<string> Roles);
}
