// Stand-in for the results server (not part of this product): field flights (jumps and throws) and their attempts.
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results.Field;
using Api = EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Stubs;

public static class FieldEndpoints
{
    private sealed record AttemptBody(Guid HeatAthleteId, int AttemptNumber, Api.FieldAttemptOutcome Outcome, int? DistanceCentimetres, decimal? Wind);
    private sealed record StatusBody(Api.ParticipationStatus Status, string? Reason);
    private sealed record OutOfCompetitionBody(bool OutOfCompetition);

    public static void MapField(this WebApplication app)
    {
        app.MapGet("api/heats/{h:guid}/field", (Guid h, State state) =>
        {
            lock (state.Gate) return Flight(state, state.Heats[h]);
        });

        // One attempt per athlete and attempt number: a repeat replaces it. The attempt made stops the clock.
        app.MapPut("api/heats/{h:guid}/field/attempts", (Guid h, AttemptBody body, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                var row = state.RowOf(heat, body.HeatAthleteId);
                var attempt = new FieldAttempt(Guid.NewGuid(), row.Id, body.AttemptNumber,
                    body.Outcome.To<FieldAttemptOutcome>(), body.DistanceCentimetres, body.Wind);
                attempt.MarkRecorded(DateTimeOffset.UtcNow);
                state.FieldAttempts.RemoveAll(a => a.HeatAthleteId == row.Id && a.AttemptNumber == body.AttemptNumber);
                state.FieldAttempts.Add(attempt);
                if (heat.AttemptClockHeatAthleteId == row.Id) heat.StopAttemptClock();
                state.Changed("FieldAttempt", heat);
            }

            return Results.NoContent();
        });

        app.MapDelete("api/heats/{h:guid}/field/athletes/{ha:guid}/attempts/{n:int}", (Guid h, Guid ha, int n, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                var row = state.RowOf(heat, ha);
                if (state.FieldAttempts.RemoveAll(a => a.HeatAthleteId == row.Id && a.AttemptNumber == n) == 0)
                    throw new KeyNotFoundException($"No attempt {n}.");
                state.Changed("FieldAttemptRemoved", heat);
            }

            return Results.NoContent();
        });

        app.MapPut("api/heats/{h:guid}/field/athletes/{ha:guid}/status", (Guid h, Guid ha, StatusBody body, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                state.RowOf(heat, ha).SetParticipationStatus(body.Status.To<EvnoVik.Domain.Athletes.ParticipationStatus>(), body.Reason);
                state.Changed("ParticipationStatus", heat);
            }

            return Results.NoContent();
        });

        app.MapPut("api/heats/{h:guid}/field/athletes/{ha:guid}/out-of-competition", (Guid h, Guid ha, OutOfCompetitionBody body, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                state.RowOf(heat, ha).SetOutOfCompetition(body.OutOfCompetition);
                state.Changed("OutOfCompetition", heat);
            }

            return Results.NoContent();
        });

        // From in progress through ready to close, as the Domain orders it.
        app.MapPost("api/heats/{h:guid}/field/close", (Guid h, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                if (heat.Status == HeatStatus.InProgress) heat.MarkReadyToClose();
                heat.Close(DateTimeOffset.UtcNow);
                state.Changed("HeatClosed", heat);
            }

            return Results.NoContent();
        });
    }

    private static Api.FieldHeatInfo Flight(State state, Heat heat)
    {
        var flight = state.FieldFlightOf(heat);
        var ev = state.EventOf(heat);
        var definition = state.Definitions[ev.EventDefinitionId];
        var competition = state.Competitions[ev.CompetitionId];
        var plan = flight.Plan;
        var rules = flight.Rules;
        var athletes = flight.Rows.Select(row =>
        {
            var registration = state.RegistrationOf(row);
            var athlete = state.Athletes[registration.AthleteId];
            var attempts = flight.Attempts[row.Id].ToList();
            var ranked = flight.Ranking[row.Id];
            // Out of competition there is no place, yet the best mark still shows.
            var best = ranked.BestDistanceCentimetres ?? attempts.Max(a => a.DistanceCentimetres);
            return new Api.FieldAthleteInfo(row.Id, athlete.FirstName, athlete.LastName, registration.Bib ?? string.Empty,
                row.StartingPosition, row.ParticipationStatus.To<Api.ParticipationStatus>(), row.OutOfCompetition, row.StatusReason,
                best, ranked.Rank,
                attempts.Select(a => new Api.FieldAttemptInfo(a.AttemptNumber, a.Outcome.To<Api.FieldAttemptOutcome>(), a.DistanceCentimetres, a.Wind)).ToList(),
                row.QualificationMark.To<Api.QualificationMark>(), state.ClubOf(registration), registration.YellowCards,
                athlete.Nationality ?? string.Empty, row.UnderProtest);
        }).ToList();
        return new Api.FieldHeatInfo(heat.Id, heat.Status.To<Api.HeatStatus>(), heat.ResultStatus.To<Api.ResultStatus>(),
            new Api.FieldRoundPlanInfo(plan.Phase.To<Api.FieldPhase>(), rules.TotalAttempts, plan.CurrentRound, plan.NextUp,
                plan.Order, plan.Pending, plan.Advancing, plan.NotAdvanced, plan.RegroupApplied,
                rules.RegroupAfter, rules.FinalistCount, rules.RegroupBeforeLast),
            athletes, WindPolicy.IsMeasured(ev.WindOverride, definition, competition.Indoor, competition.MeasureWind), definition.CanMeasureWind);
    }
}
