using EvnoVik.Desktop.Core.Api;
using EvnoVik.Stubs;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace EvnoVik.Tests;

/// <summary>
/// The results server stand-in, started in-process on a free loopback port with fresh seed data;
/// the test classes of the <see cref="ServerCollection"/> share it.
/// </summary>
public sealed class ServerFixture : IAsyncLifetime
{
    private WebApplication? app;

    public Uri Address { get; private set; } = null!;

    public async Task InitializeAsync() => (app, Address) = await ResultsServer.StartAsync();

    public async Task DisposeAsync()
    {
        if (app is not null) await app.DisposeAsync();
    }

    public HttpClient NewHttp() => new() { BaseAddress = Address };

    /// <summary>The stand-in's state, for a write no endpoint makes yet; take <see cref="State.Gate"/> around it.</summary>
    public State State => app!.Services.GetRequiredService<State>();

    /// <summary>An HttpClient carrying the bearer of a seed user: admin, secretary, referee or club (password "pw-" + name).</summary>
    public async Task<HttpClient> SignedInHttpAsync(string user = "secretary")
    {
        var http = NewHttp();
        await new EvnoVikApiClient(http).LoginAsync(user, "pw-" + user);
        return http;
    }

    public async Task<EvnoVikApiClient> SignedInAsync(string user = "secretary") => new(await SignedInHttpAsync(user));
}

/// <summary>
/// Holds back the reply to each request whose path contains <see cref="Hold"/> (looked at when the
/// request goes out) until <see cref="Release"/> is set, so a test can have an older reply land last.
/// </summary>
public sealed class HoldingHandler() : DelegatingHandler(new HttpClientHandler())
{
    public string? Hold { get; set; }

    public TaskCompletionSource Release { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var held = Hold is { } part && request.RequestUri!.AbsolutePath.Contains(part, StringComparison.Ordinal);
        var response = await base.SendAsync(request, ct);
        if (held) await Release.Task;
        return response;
    }
}

[CollectionDefinition(Name)]
public sealed class ServerCollection : ICollectionFixture<ServerFixture>
{
    public const string Name = "Server";
}

/// <summary>The ids of stubs/ResultsServer/seed.json.</summary>
public static class Seed
{
    /// <summary>"Summer Games", running; bibs 101-108 (men, clubs LSK, PKJK, SSK) and relay teams R1-R3.</summary>
    public static readonly Guid Competition = Guid.Parse("c0000000-0000-0000-0000-000000000001");

    /// <summary>100 m: round 1 "Heats", heat 1 bibs 101-103 and heat 2 bibs 104-106, lanes 3-5, both Ready.</summary>
    public static readonly Guid Sprint100 = Guid.Parse("e0000000-0000-0000-0000-000000000001");
    public static readonly Guid Sprint100Heat1 = Guid.Parse("b0000000-0000-0000-0000-000000000101");
    public static readonly Guid Sprint100Heat2 = Guid.Parse("b0000000-0000-0000-0000-000000000102");

    /// <summary>4x100 m: one heat, teams R1-R3 in lanes 3-5, Ready.</summary>
    public static readonly Guid Relay = Guid.Parse("e0000000-0000-0000-0000-000000000002");
    public static readonly Guid RelayHeat = Guid.Parse("b0000000-0000-0000-0000-000000000201");

    /// <summary>Long jump: one flight, bibs 101, 103, 105, 107, in progress.</summary>
    public static readonly Guid LongJump = Guid.Parse("e0000000-0000-0000-0000-000000000003");
    public static readonly Guid LongJumpHeat = Guid.Parse("b0000000-0000-0000-0000-000000000301");

    /// <summary>High jump: one flight, bibs 102, 104, 106, 108, Ready, bars 170-190 by 5.</summary>
    public static readonly Guid HighJump = Guid.Parse("e0000000-0000-0000-0000-000000000004");
    public static readonly Guid HighJumpHeat = Guid.Parse("b0000000-0000-0000-0000-000000000401");

    /// <summary>200 m: entries 101-108, six lanes, round 1 without heats (the start list makes them).</summary>
    public static readonly Guid Sprint200 = Guid.Parse("e0000000-0000-0000-0000-000000000005");

    /// <summary>110 m hurdles (the call room's): heat 1 bibs 101-103, heat 2 bibs 104-106, heat 3 bibs 107-108, all Ready.</summary>
    public static readonly Guid Hurdles = Guid.Parse("e0000000-0000-0000-0000-000000000006");
    public static readonly Guid HurdlesHeat1 = Guid.Parse("b0000000-0000-0000-0000-000000000601");
    public static readonly Guid HurdlesHeat2 = Guid.Parse("b0000000-0000-0000-0000-000000000602");
    public static readonly Guid HurdlesHeat3 = Guid.Parse("b0000000-0000-0000-0000-000000000603");

    /// <summary>"CIS Day", running, starting before Summer Games; bibs 201-208 (women); 60 m, shot put (in progress, round 2) and pole vault.</summary>
    public static readonly Guid CisDay = Guid.Parse("c0000000-0000-0000-0000-000000000003");

    /// <summary>60 m heat 2 (heat 1 closed: 201 7.62, 202 7.45, 203 7.80), in progress: 204 7.51, 205 none, 206 7.70.</summary>
    public static readonly Guid Cis60Heat2 = Guid.Parse("b0000000-0000-0000-0000-000000001602");

    /// <summary>Pole vault: one flight in progress, bar 3.40 (3.00-3.60): 205 o xo, 206 xxx, 207 starts at 3.60, 208 o x at 3.20, 3.40.</summary>
    public static readonly Guid CisPoleVaultHeat = Guid.Parse("b0000000-0000-0000-0000-000000001801");

    /// <summary>
    /// 110 m hurdles: round 1 "Heats" (Q 2 + q 2) finished, heat 1 bibs 101-104 in 14.10, 14.30, 14.60, 15.20,
    /// heat 2 bibs 105-108 in 14.20, 14.40, 14.50, 14.90; round 2 "Semi-final" with two empty heats.
    /// </summary>
    public static readonly Guid NextRoundHurdles = Guid.Parse("e0000000-0000-0000-0000-000000000026");

    /// <summary>60 m: one round "Heats" without qualification rules, finished: bibs 101, 102, 103 in 7.10, 7.30, 7.20.</summary>
    public static readonly Guid NextRoundSprint60 = Guid.Parse("e0000000-0000-0000-0000-000000000027");

    /// <summary>Triple jump: one flight, bibs 102, 104, 106, in progress; 3 attempts, the best 2 go on after the first.</summary>
    public static readonly Guid TripleJumpHeat = Guid.Parse("b0000000-0000-0000-0000-000000003601");

    /// <summary>Shot put: one flight, bibs 106, 108, in progress (a test closes it).</summary>
    public static readonly Guid ShotPutHeat = Guid.Parse("b0000000-0000-0000-0000-000000003701");

    /// <summary>Discus: one flight, bibs 101-106, in progress (the infield display test throws in it).</summary>
    public static readonly Guid DiscusHeat = Guid.Parse("b0000000-0000-0000-0000-000000003801");

    /// <summary>Pole vault: three flights of one final, all in progress, no bar: 101-103 (the bar, starting
    /// heights), 104-106 (attempts, closed by its test), 107-108 (the jump-off).</summary>
    public static readonly Guid PoleVault = Guid.Parse("e0000000-0000-0000-0000-000000000046");
    public static readonly Guid PoleVaultBarFlight = Guid.Parse("b0000000-0000-0000-0000-000000004601");
    public static readonly Guid PoleVaultAttemptsFlight = Guid.Parse("b0000000-0000-0000-0000-000000004602");
    public static readonly Guid PoleVaultJumpOffFlight = Guid.Parse("b0000000-0000-0000-0000-000000004603");

    /// <summary>110 m hurdles, for the timing programs: heat 1 bibs 101-103, 107, 108 in lanes 3-7, heat 2 bibs 104-106 in lanes 3-5, both Ready.</summary>
    public static readonly Guid TimingHurdles = Guid.Parse("e0000000-0000-0000-0000-000000000056");
    public static readonly Guid TimingHurdlesHeat1 = Guid.Parse("b0000000-0000-0000-0000-000000005601");
    public static readonly Guid TimingHurdlesHeat2 = Guid.Parse("b0000000-0000-0000-0000-000000005602");

    /// <summary>The offline desk's heats, all in progress: 150 m bibs 101-104, long jump 101-102, high jump 101-102 with the bar at 1.50.</summary>
    public static readonly Guid OfflineTrackHeat = Guid.Parse("b0000000-0000-0000-0000-000000006601");
    public static readonly Guid OfflineFieldHeat = Guid.Parse("b0000000-0000-0000-0000-000000006701");
    public static readonly Guid OfflineVerticalHeat = Guid.Parse("b0000000-0000-0000-0000-000000006801");
}
