// Stand-in for the results server (not part of this product): competitions, their events, entry log and start lists.
using EvnoVik.Domain.Events;
using Api = EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Stubs;

public static class CompetitionEndpoints
{
    public static void MapCompetitions(this WebApplication app)
    {
        app.MapGet("api/competitions", (State state) =>
        {
            lock (state.Gate)
                return state.Competitions.Values
                    .Select(c => new Api.CompetitionInfo(c.Id, c.Name, c.StartDate, c.EndDate, c.State.To<Api.CompetitionState>()))
                    .ToList();
        });

        app.MapGet("api/competitions/{c:guid}/events", (Guid c, State state) =>
        {
            lock (state.Gate)
            {
                var competition = state.Competitions[c];
                return state.Events.Values.Where(e => e.CompetitionId == c)
                    .OrderBy(e => e.ScheduledDate).ThenBy(e => e.ScheduledTime)
                    .Select(e =>
                    {
                        var definition = state.Definitions[e.EventDefinitionId];
                        var heats = state.Heats.Values.Select(h => (Heat: h, Round: state.Rounds[h.RoundId]))
                            .Where(x => x.Round.CompetitionEventId == e.Id)
                            .OrderBy(x => x.Round.Number).ThenBy(x => x.Heat.Number)
                            .Select(x => new Api.EventHeatInfo(x.Heat.Id, x.Heat.Number, x.Heat.Status.To<Api.HeatStatus>(),
                                x.Heat.ResultStatus.To<Api.ResultStatus>(), x.Round.Number, x.Round.Name,
                                x.Round.ScheduledDate, x.Round.ScheduledTime))
                            .ToList();
                        return new Api.CompetitionEventInfo(e.Id, e.Name, definition.Code, definition.DisciplineType.To<Api.DisciplineType>(),
                            e.Sex.ToString(), heats,
                            WindPolicy.IsMeasured(e.WindOverride, definition, competition.Indoor, competition.MeasureWind),
                            definition.CanMeasureWind, e.ScheduledDate, e.ScheduledTime,
                            state.Entries.Values.Count(x => x.CompetitionEventId == e.Id && x.Status == EntryStatus.Active));
                    })
                    .ToList();
            }
        });

        // Newest first; "new" until the log is marked read.
        app.MapGet("api/competitions/{c:guid}/entry-log", (Guid c, State state) =>
        {
            lock (state.Gate)
            {
                var readAt = state.Competitions[c].EntryLogReadAt;
                return state.EntryLog.Where(l => l.CompetitionId == c).OrderByDescending(l => l.At)
                    .Select(l => new Api.EntryLogRow(l.At, l.ClubId is { } club ? state.Clubs[club].Name : string.Empty,
                        state.Athletes[l.AthleteId].FullName(), state.Events[l.CompetitionEventId].Name, l.Action.ToString(),
                        l.UserName, readAt is null || l.At > readAt))
                    .ToList();
            }
        });

        app.MapPost("api/competitions/{c:guid}/entry-log/read", (Guid c, State state) =>
        {
            lock (state.Gate)
            {
                state.Competitions[c].MarkEntryLogRead(DateTimeOffset.UtcNow);
                state.Changed("EntryLogRead", c);
            }

            return Results.NoContent();
        });

        // The first round's heats are made anew from the active entries: as few heats as the lanes
        // allow, then lanes in order (lanes for track and relay only; field rows keep their order).
        app.MapPost("api/competition-events/{e:guid}/start-list", (Guid e, State state) =>
        {
            lock (state.Gate)
            {
                var ev = state.Events[e];
                var definition = state.Definitions[ev.EventDefinitionId];
                var round = state.Rounds.Values.Where(r => r.CompetitionEventId == e).MinBy(r => r.Number)
                    ?? throw new KeyNotFoundException("The event has no round.");
                // The started heats first, so that their refusal changes nothing.
                var old = state.Heats.Values.Where(h => h.RoundId == round.Id).OrderByDescending(h => h.Status).ToList();
                foreach (var heat in old) heat.SyncReadiness(0);
                foreach (var heat in old) state.Remove(heat);

                var entries = state.Entries.Values.Where(x => x.CompetitionEventId == e && x.Status == EntryStatus.Active).Select(x => x.Id).ToList();
                var lanes = definition.DisciplineType is DisciplineType.Track or DisciplineType.Relay;
                foreach (var generated in new HeatGenerationService().GenerateBalanced(entries, ev.LaneCount).Heats)
                {
                    var heat = new Heat(Guid.NewGuid(), round.Id, generated.HeatNumber);
                    var assigned = new LaneAssignmentService().AssignSequential(generated.EventEntryIds, ev.LaneCount);
                    for (var i = 0; i < assigned.Count; i++)
                    {
                        var row = new HeatAthlete(Guid.NewGuid(), heat.Id, assigned[i].EventEntryId, i + 1, lanes ? assigned[i].Lane : null);
                        state.HeatAthletes.Add(row.Id, row);
                    }

                    heat.MarkReady(assigned.Count);
                    state.Heats.Add(heat.Id, heat);
                }

                state.Changed("StartListGenerated", ev.CompetitionId, ev.Id);
            }

            return Results.NoContent();
        });
    }
}
