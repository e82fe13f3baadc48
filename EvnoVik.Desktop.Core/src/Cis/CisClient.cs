using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Desktop.Core.Cis;

/// <summary>
/// The CIS over the network: the server's web API, read without signing in.
/// </summary>
public sealed class CisClient(HttpClient http) : ICisSource
{
    /// <summary>
    /// Web defaults match property names case-insensitively and write camelCase; the converter
    /// reads and writes enums by name.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
    };

    private readonly EvnoVikApiClient _api = new(http);

    public Task<IReadOnlyList<CompetitionInfo>> CompetitionsAsync(CancellationToken ct = default) =>
        _api.GetCompetitionsAsync(ct);

    public Task<CisInfo> CisAsync(Guid competitionId, CancellationToken ct = default) =>
        GetAsync<CisInfo>($"api/competitions/{competitionId}/cis", ct);

    public Task<RoundWithSummaryInfo> RoundAsync(Guid competitionEventId, int round, CancellationToken ct = default) =>
        GetAsync<RoundWithSummaryInfo>($"api/competition-events/{competitionEventId}/rounds/{round}/results", ct);

    private async Task<T> GetAsync<T>(string url, CancellationToken ct)
    {
        using var response = await http.GetAsync(url, ct);
        await EvnoVikApiClient.EnsureSuccessAsync(response, ct);
        // A literal JSON null body becomes an ApiException that carries the status code.
        return await response.Content.ReadFromJsonAsync<T>(Json, ct)
            ?? throw new ApiException("The server sent nothing.", (int)response.StatusCode);
    }
}
