// Stand-in for the results server (not part of this product): the host, started by `dotnet run` or in-process by the tests.
using System.Text.Json.Serialization;
using EvnoVik.Desktop.Core.Api;
using Microsoft.AspNetCore.SignalR;

namespace EvnoVik.Stubs;

/// <summary>Builds the stand-in and starts it, from the command line or in-process for the tests.</summary>
public static class ResultsServer
{
    public static Task Main(string[] args) => Build(args).RunAsync();

    /// <summary>
    /// Starts it on <paramref name="url"/> (port 0 takes a free one) with fresh seed data, and gives
    /// the running app and its base address as <see cref="ServerAddress.Parse"/> gives it.
    /// </summary>
    public static async Task<(WebApplication App, Uri Address)> StartAsync(string url = "http://127.0.0.1:0", string? seedPath = null)
    {
        var app = Build(["--urls", url], seedPath);
        await app.StartAsync();
        return (app, ServerAddress.Parse(app.Urls.First()));
    }

    public static WebApplication Build(string[] args, string? seedPath = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ApplicationName = typeof(ResultsServer).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory,
        });
        // Loopback only, unless --urls names another address.
        if (builder.Configuration["urls"] is null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        // "Now listening on" stays; the line per request goes.
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);

        // The wire: web defaults (camelCase) with enums by name, for REST and the hub alike.
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));
        builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.Converters.Add(new JsonStringEnumConverter()));
        builder.Services.AddSingleton(sp => State.Load(
            seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), sp.GetRequiredService<IHubContext<CompetitionHub>>()));

        var app = builder.Build();
        app.UseRules();
        app.MapAuth();
        app.MapCompetitions();
        app.MapAppVersions();
        app.MapRealtime();
        app.MapCallRoom();
        app.MapCis();
        app.MapRounds();
        app.MapField();
        app.MapAttemptClock();
        app.MapVertical();
        app.MapTrack();
        app.MapTiming();
        return app;
    }
}
