// Stand-in for the results server (not part of this product): the call room of the heats (open, call in, close with DNE, reopen).
using EvnoVik.Desktop.Core.CallRoom;
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Events;
using Api = EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Stubs;

public static class CallRoomEndpoints
{
    public static void MapCallRoom(this WebApplication app)
    {
        // The heats with a start list: those not yet started (ready to call) first, then by schedule.
        app.MapGet("api/competitions/{c:guid}/call-room", (Guid c, State state) =>
        {
            lock (state.Gate)
            {
                _ = state.Competitions[c];
                return state.Heats.Values
                    .Select(h => (Heat: h, Round: state.Rounds[h.RoundId], Event: state.EventOf(h),
                        Rows: state.HeatAthletes.Values.Where(x => x.HeatId == h.Id).ToList()))
                    .Where(x => x.Event.CompetitionId == c && x.Rows.Count > 0)
                    .OrderBy(x => x.Heat.Status != HeatStatus.Ready)
                    .ThenBy(x => x.Round.ScheduledDate).ThenBy(x => x.Round.ScheduledTime)
                    .ThenBy(x => x.Event.Name).ThenBy(x => x.Round.Number).ThenBy(x => x.Heat.Number)
                    .Select(x => new CallRoomHeatInfo(x.Heat.Id, x.Event.Id, Name(state, x.Heat), x.Round.ScheduledDate,
                        x.Round.ScheduledTime, x.Heat.Status.To<Api.HeatStatus>(), x.Heat.CallRoomOpen,
                        x.Heat.CallRoomClosedAt is not null, x.Rows.Count, x.Rows.Count(r => r.CalledInAt is not null)))
                    .ToList();
            }
        });

        app.MapGet("api/heats/{h:guid}/call-room", (Guid h, State state) =>
        {
            lock (state.Gate) return Room(state, state.Heats[h]);
        });

        app.MapPost("api/heats/{h:guid}/call-room/open", (Guid h, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                heat.OpenCallRoom(DateTimeOffset.UtcNow);
                state.Changed("CallRoomOpened", heat);
                return Room(state, heat);
            }
        });

        // The active athletes not called in become DNE; their count is the reply.
        app.MapPost("api/heats/{h:guid}/call-room/close", (Guid h, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                heat.CloseCallRoom(DateTimeOffset.UtcNow);
                var missing = state.HeatAthletes.Values
                    .Where(x => x.HeatId == h && x.CalledInAt is null && x.ParticipationStatus == ParticipationStatus.Active).ToList();
                foreach (var row in missing)
                {
                    row.SetParticipationStatus(ParticipationStatus.Dne, CallRoomReason);
                }

                state.Changed("CallRoomClosed", heat);
                return new { dne = missing.Count };
            }
        });

        // Takes back the DNE the close gave.
        app.MapPost("api/heats/{h:guid}/call-room/reopen", (Guid h, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                heat.ReopenCallRoom();
                foreach (var row in state.HeatAthletes.Values.Where(x => x.HeatId == h
                    && x.ParticipationStatus == ParticipationStatus.Dne && x.StatusReason == CallRoomReason))
                {
                    row.SetParticipationStatus(ParticipationStatus.Active);
                }

                state.Changed("CallRoomReopened", heat);
                return Room(state, heat);
            }
        });

        app.MapPost("api/heat-athletes/{ha:guid}/call-room/toggle", (Guid ha, State state) =>
        {
            lock (state.Gate)
            {
                var row = state.HeatAthletes[ha];
                row.ToggleCalledIn(DateTimeOffset.UtcNow);
                state.Changed("CalledIn", state.Heats[row.HeatId]);
                return Row(state, row);
            }
        });
    }

    /// <summary>The reason a call room's DNE carries, by which reopening finds them.</summary>
    private const string CallRoomReason = "Did not enter (call room)";

    private static string Name(State state, Heat heat) =>
        $"{state.EventOf(heat).Name}, {state.Rounds[heat.RoundId].Name} {heat.Number}";

    private static CallRoomInfo Room(State state, Heat heat) =>
        new(heat.Id, state.EventOf(heat).CompetitionId, Name(state, heat), heat.CallRoomOpen, heat.CallRoomClosedAt is not null,
            heat.Status >= HeatStatus.InProgress,
            state.HeatAthletes.Values.Where(x => x.HeatId == heat.Id).OrderBy(x => x.StartingPosition).Select(x => Row(state, x)).ToList());

    private static CallRoomAthleteInfo Row(State state, HeatAthlete row)
    {
        var registration = state.RegistrationOf(row);
        return new(row.Id, registration.Bib ?? string.Empty, state.Athletes[registration.AthleteId].FullName(), state.ClubOf(registration),
            row.Lane, row.StartingPosition, row.CalledInAt, row.ParticipationStatus.To<Api.ParticipationStatus>());
    }
}
