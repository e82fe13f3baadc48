// Stand-in for the results server (not part of this product): the attempt clock of a field flight.
using EvnoVik.Desktop.Core.Cis;
using EvnoVik.Domain.Events;
using Api = EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Stubs;

public static class AttemptClockEndpoints
{
    public static void MapAttemptClock(this WebApplication app)
    {
        app.MapGet("api/heats/{h:guid}/attempt-clock", (Guid h, State state) =>
        {
            lock (state.Gate) return Clock(state, state.Heats[h]);
        });

        // For the athlete up, for the rule's seconds unless the call names others; the Domain checks the heat and the time.
        app.MapPost("api/heats/{h:guid}/attempt-clock/start", (Guid h, int? seconds, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                var (up, rule) = state.ClockTurnOf(heat);
                if (up is null) return Results.Problem(detail: "Nobody is up.", statusCode: StatusCodes.Status409Conflict);
                heat.StartAttemptClock(DateTimeOffset.UtcNow, seconds ?? rule!.Value, up.Id);
                state.Changed("AttemptClock", heat);
                return Results.Ok(Clock(state, heat));
            }
        });

        app.MapPost("api/heats/{h:guid}/attempt-clock/stop", (Guid h, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                heat.StopAttemptClock();
                state.Changed("AttemptClock", heat);
                return Clock(state, heat);
            }
        });
    }

    private static Api.AttemptClockStateInfo Clock(State state, Heat heat)
    {
        var (up, rule) = state.ClockTurnOf(heat);
        AttemptClockInfo? clock = null;
        if (heat is { AttemptClockHeatAthleteId: { } id, AttemptClockSeconds: { } seconds, AttemptClockStartedAt: { } startedAt })
        {
            var registration = state.RegistrationOf(state.HeatAthletes[id]);
            clock = new AttemptClockInfo(id, registration.Bib ?? string.Empty, state.Athletes[registration.AthleteId].FullName(),
                seconds, startedAt, seconds - (DateTimeOffset.UtcNow - startedAt).TotalSeconds);
        }

        return new Api.AttemptClockStateInfo(clock!, up?.Id, rule);
    }
}
