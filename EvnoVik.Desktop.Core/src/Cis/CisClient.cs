/*
 * Reads the CIS panel's data from the server's web API; every method passes a route to one
 * EvnoVikApiClient built over the supplied HttpClient, and nothing is kept between calls.
 */
using EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Desktop.Core.Cis;

/// <summary>
/// The CIS over the network: the server's web API, read without signing in.
/// </summary>
public sealed class CisClient(HttpClient http) : ICisSource
{
    private readonly EvnoVikApiClient _api = new(http);

    public Task<IReadOnlyList<CompetitionInfo>> CompetitionsAsync(CancellationToken ct = default) =>
        _api.GetCompetitionsAsync(ct);

    public Task<CisInfo> CisAsync(Guid competitionId, CancellationToken ct = default) =>
        _api.GetAsync<CisInfo>($"api/competitions/{competitionId}/cis", ct);

    /// <summary>
    /// The round number goes into the route unchanged: round 2 asks for rounds/2/results of that
    /// event.
    /// </summary>
    public Task<RoundWithSummaryInfo> RoundAsync(Guid competitionEventId, int round, CancellationToken ct = default) =>
        _api.GetAsync<RoundWithSummaryInfo>($"api/competition-events/{competitionEventId}/rounds/{round}/results", ct);
}
