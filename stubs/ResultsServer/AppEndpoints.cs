// Stand-in for the results server (not part of this product): the versions of the apps to update to.
namespace EvnoVik.Stubs;

public static class AppEndpoints
{
    public static void MapAppVersions(this WebApplication app)
    {
        app.MapGet("api/app-version/{name}", (string name, State state) =>
            state.AppVersions.TryGetValue(name, out var version) ? Results.Ok(version) : Results.NotFound());
        app.MapGet("api/results-app", (State state) =>
            state.ResultsApp is { } version ? Results.Ok(version) : Results.NotFound());
    }
}
