using EvnoVik.Desktop.Core.Api;
using EvnoVik.Stubs;
using Microsoft.AspNetCore.Builder;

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

    /// <summary>An HttpClient carrying the bearer of a seed user: admin, secretary, referee or club (password "pw-" + name).</summary>
    public async Task<HttpClient> SignedInHttpAsync(string user = "secretary")
    {
        var http = NewHttp();
        await new EvnoVikApiClient(http).LoginAsync(user, "pw-" + user);
        return http;
    }

    public async Task<EvnoVikApiClient> SignedInAsync(string user = "secretary") => new(await SignedInHttpAsync(user));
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

    /// <summary>110 m hurdles, for the timing programs: heat 1 bibs 101-103, 107, 108 in lanes 3-7, heat 2 bibs 104-106 in lanes 3-5, both Ready.</summary>
    public static readonly Guid TimingHurdles = Guid.Parse("e0000000-0000-0000-0000-000000000056");
    public static readonly Guid TimingHurdlesHeat1 = Guid.Parse("b0000000-0000-0000-0000-000000005601");
    public static readonly Guid TimingHurdlesHeat2 = Guid.Parse("b0000000-0000-0000-0000-000000005602");
}
