// Stand-in for the results server (not part of this product): the state in memory, loaded from seed.json.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Clubs;
using EvnoVik.Domain.Competitions;
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results.Field;
using EvnoVik.Domain.Results.Track;
using EvnoVik.Domain.Results.Vertical;
using Microsoft.AspNetCore.SignalR;
using Api = EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Stubs;

/// <summary>
/// Everything the stand-in knows, held as the Domain's own entities by id; an unknown id throws
/// KeyNotFoundException, which answers 404. Endpoints read and write under <see cref="Gate"/> and
/// call <see cref="Changed(string, Guid, Guid?, Guid?)"/> after a write. An area needing more keeps
/// it in its own part of this class (State.Area.cs).
/// </summary>
public sealed partial class State(IHubContext<CompetitionHub> hub)
{
    /// <summary>Taken around every read and write of the entities.</summary>
    public Lock Gate { get; } = new();

    public Dictionary<Guid, Competition> Competitions { get; } = [];
    public Dictionary<Guid, Club> Clubs { get; } = [];
    public Dictionary<Guid, Athlete> Athletes { get; } = [];
    public Dictionary<Guid, CompetitionAthlete> Registrations { get; } = [];
    public Dictionary<Guid, EventDefinition> Definitions { get; } = [];
    public Dictionary<Guid, CompetitionEvent> Events { get; } = [];
    public Dictionary<Guid, EventEntry> Entries { get; } = [];
    public Dictionary<Guid, Round> Rounds { get; } = [];
    public Dictionary<Guid, Heat> Heats { get; } = [];
    public Dictionary<Guid, HeatAthlete> HeatAthletes { get; } = [];
    public List<EntryLogEntry> EntryLog { get; } = [];

    /// <summary>The results the heats hold: a track time per heat athlete, field and vertical attempts.</summary>
    public Dictionary<Guid, TrackResult> TrackResults { get; } = [];
    public List<FieldAttempt> FieldAttempts { get; } = [];
    public List<VerticalAttempt> VerticalAttempts { get; } = [];

    public List<User> Users { get; } = [];

    /// <summary>The signed-in users by their bearer token.</summary>
    public ConcurrentDictionary<string, User> Tokens { get; } = new();

    /// <summary>The first 2xx reply to each Idempotency-Key.</summary>
    public ConcurrentDictionary<string, (int Status, string? ContentType, byte[] Body)> Replies { get; } = new();

    /// <summary>The newest version of each desktop app ("cis", ...), and of the results app.</summary>
    public Dictionary<string, Api.ResultsAppVersion> AppVersions { get; } = [];
    public Api.ResultsAppVersion? ResultsApp { get; private set; }

    public CompetitionEvent EventOf(Heat heat) => Events[Rounds[heat.RoundId].CompetitionEventId];

    public CompetitionAthlete RegistrationOf(HeatAthlete row) => Registrations[Entries[row.EventEntryId].CompetitionAthleteId];

    /// <summary>The entry's own club, else the athlete's; empty without one.</summary>
    public string ClubOf(CompetitionAthlete registration) =>
        (registration.ClubId ?? Athletes[registration.AthleteId].ClubId) is { } id ? Clubs[id].Name : string.Empty;

    /// <summary>Takes a heat out with its athletes.</summary>
    public void Remove(Heat heat)
    {
        Heats.Remove(heat.Id);
        foreach (var row in HeatAthletes.Values.Where(x => x.HeatId == heat.Id).ToList())
            HeatAthletes.Remove(row.Id);
    }

    /// <summary>Tells the competition's group on the hub that something changed.</summary>
    public void Changed(string type, Guid competitionId, Guid? competitionEventId = null, Guid? heatId = null) =>
        _ = hub.Clients.Group(competitionId.ToString()).SendAsync("event",
            new Api.RealtimeMessage(type, competitionId, competitionEventId, heatId, DateTimeOffset.UtcNow));

    public void Changed(string type, Heat heat)
    {
        var ev = EventOf(heat);
        Changed(type, ev.CompetitionId, ev.Id, heat.Id);
    }

    private static readonly JsonSerializerOptions SeedJson = new(JsonSerializerDefaults.Web)
    {
        ReadCommentHandling = JsonCommentHandling.Skip,
        Converters = { new JsonStringEnumConverter() },
    };

    public static State Load(string path, IHubContext<CompetitionHub> hub)
    {
        var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), SeedJson)!;
        var state = new State(hub) { ResultsApp = seed.ResultsApp };
        state.Users.AddRange(seed.Users);
        foreach (var (app, version) in seed.AppVersions) state.AppVersions[app] = version;
        foreach (var c in seed.Clubs)
        {
            var club = new Club(Guid.NewGuid(), c.Code, c.Name);
            state.Clubs.Add(club.Id, club);
        }

        foreach (var c in seed.Competitions) state.Add(c);
        return state;
    }

    /// <summary>
    /// A seeded heat athlete's id, worked out from its heat's id and its place in the heat: the same
    /// on every start, so saves queued before a restart still land.
    /// </summary>
    private static Guid SeedRowId(Guid heatId, int position) =>
        new(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes($"{heatId}/{position}")));

    private void Add(SeedCompetition c)
    {
        var now = DateTimeOffset.UtcNow;
        var competition = new Competition(c.Id, c.Name, c.StartDate, c.EndDate);
        // The state is reached through the Domain's own steps.
        if (c.State >= CompetitionState.Ready) competition.MarkReady();
        if (c.State >= CompetitionState.Running) competition.Start();
        if (c.State >= CompetitionState.Finished) competition.Finish();
        Competitions.Add(competition.Id, competition);

        var bibs = new Dictionary<string, CompetitionAthlete>();
        foreach (var a in c.Athletes)
        {
            var athlete = a.Team is { } team ? Athlete.Team(Guid.NewGuid(), team, a.Sex) : new Athlete(Guid.NewGuid(), a.FirstName!, a.LastName!, a.Sex);
            athlete.SetClub(Clubs.Values.Single(x => x.Code == a.Club).Id);
            Athletes.Add(athlete.Id, athlete);
            var registration = new CompetitionAthlete(Guid.NewGuid(), c.Id, athlete.Id, a.Bib);
            Registrations.Add(registration.Id, registration);
            bibs.Add(a.Bib, registration);
        }

        foreach (var e in c.Events)
        {
            var definition = new EventDefinition(Guid.NewGuid(), e.Code, e.Name, e.Discipline, e.DistanceMetres, e.RequiresWind);
            if (e.TeamSize > 1) definition.SetTeamSize(e.TeamSize);
            Definitions.Add(definition.Id, definition);
            var ev = new CompetitionEvent(e.Id, c.Id, definition.Id, e.Name, e.Sex, e.LaneCount);
            ev.Schedule(e.Date, e.Time);
            if (e.AttemptRules is { } attemptRules) ev.SetAttemptRules(attemptRules);
            Events.Add(ev.Id, ev);

            var entries = new Dictionary<string, EventEntry>();
            foreach (var bib in e.Entries)
            {
                var entry = new EventEntry(Guid.NewGuid(), ev.Id, bibs[bib].Id);
                Entries.Add(entry.Id, entry);
                entries.Add(bib, entry);
            }

            foreach (var r in e.Rounds)
            {
                var round = new Round(r.Id, ev.Id, r.Number, r.Type, r.Name);
                round.Schedule(e.Date, r.Time);
                if (r.Qualification is { } rules) round.SetQualificationRules(rules);
                Rounds.Add(round.Id, round);
                foreach (var h in r.Heats)
                {
                    var heat = new Heat(h.Id, round.Id, h.Number);
                    Heats.Add(heat.Id, heat);
                    var position = 0;
                    foreach (var a in h.Athletes)
                    {
                        var row = new HeatAthlete(SeedRowId(heat.Id, ++position), heat.Id, entries[a.Bib].Id, position, a.Lane);
                        HeatAthletes.Add(row.Id, row);
                        if (a.Start is { } start) row.SetInitialHeight(start);
                        if (a.Result is { } result) AddSeedResult(e.Discipline, row, result);
                    }

                    if (h.Bars is { } bars) heat.SetBarSchedule(bars);
                    if (h.Bar is { } bar) heat.SetBar(bar);
                    if (position > 0) heat.MarkReady(position);
                    if (h.Status >= HeatStatus.InProgress) heat.Start(now);
                    if (h.Status >= HeatStatus.ReadyToClose) heat.MarkReadyToClose();
                    if (h.Status >= HeatStatus.Closed) heat.Close(now);
                }
            }
        }

        foreach (var l in c.EntryLog)
        {
            var athlete = Athletes[bibs[l.Bib].AthleteId];
            var ev = Events.Values.Single(x => x.CompetitionId == c.Id && Definitions[x.EventDefinitionId].Code == l.Event);
            EntryLog.Add(new EntryLogEntry(Guid.NewGuid(), c.Id, ev.Id, athlete.Id, athlete.ClubId, l.Action, l.UserName, l.At));
        }
    }

    // The shape of seed.json; athletes, entries and heat rows are named by bib, log rows' events by code.
    private sealed record Seed(List<User> Users, Dictionary<string, Api.ResultsAppVersion> AppVersions,
        Api.ResultsAppVersion? ResultsApp, List<SeedClub> Clubs, List<SeedCompetition> Competitions);
    private sealed record SeedClub(string Code, string Name);
    private sealed record SeedCompetition(Guid Id, string Name, DateOnly StartDate, DateOnly EndDate, CompetitionState State,
        List<SeedAthlete> Athletes, List<SeedEvent> Events, List<SeedLog> EntryLog);
    private sealed record SeedAthlete(string Bib, string? FirstName, string? LastName, string? Team, Sex Sex, string Club);
    private sealed record SeedEvent(Guid Id, string Code, string Name, DisciplineType Discipline, int? DistanceMetres,
        bool RequiresWind, int TeamSize, Sex Sex, int LaneCount, DateOnly? Date, TimeOnly? Time, List<string> Entries, List<SeedRound> Rounds,
        AttemptRules? AttemptRules);
    private sealed record SeedRound(Guid Id, int Number, RoundType Type, string Name, TimeOnly? Time, List<SeedHeat> Heats,
        QualificationRules? Qualification);
    private sealed record SeedHeat(Guid Id, int Number, HeatStatus Status, List<SeedRow> Athletes, List<int>? Bars, int? Bar);
    // Result (State.Cis.cs): a track time, field attempts, or vertical "height:marks" pairs; Start: a starting height.
    private sealed record SeedRow(string Bib, int? Lane, string? Result, int? Start);
    private sealed record SeedLog(DateTimeOffset At, string Bib, string Event, EntryLogAction Action, string UserName);
}

/// <summary>A user of the seed; the roles are Administrator, Secretary, Referee, ClubManager.</summary>
public sealed record User(string UserName, string Password, string? DisplayName, IReadOnlyList<string> Roles);
