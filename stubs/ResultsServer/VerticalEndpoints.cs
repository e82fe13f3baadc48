// Stand-in for the results server (not part of this product): vertical flights (bar, heights, starting heights, attempts, statuses, close) and their jump-off.
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Common;
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results.Vertical;
using Api = EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Stubs;

public static class VerticalEndpoints
{
    private static readonly VerticalRankingService Ranking = new();

    public static void MapVertical(this WebApplication app)
    {
        app.MapGet("api/heats/{h:guid}/vertical", (Guid h, State state) =>
        {
            lock (state.Gate) return Read(state, state.Heats[h]);
        });

        // The attempt number counts on from the athlete's attempts at that height; three failures in a row put them out.
        app.MapPost("api/heats/{h:guid}/vertical/attempts", (Guid h, AttemptBody body, State state) => state.Write(h, "VerticalAttempt", heat =>
        {
            InProgress(heat);
            var mine = AttemptsOf(state, state.RowOf(heat, body.HeatAthleteId).Id);
            if (Ranking.IsEliminated(Records(mine))) throw new DomainException("The athlete is out: three failures in a row.");
            var attempt = new VerticalAttempt(Guid.NewGuid(), body.HeatAthleteId, body.HeightCentimetres,
                mine.Count(x => x.HeightCentimetres == body.HeightCentimetres) + 1, body.Outcome.To<VerticalAttemptOutcome>());
            attempt.MarkRecorded(DateTimeOffset.UtcNow);
            state.VerticalAttempts.Add(attempt);
        }));

        app.MapDelete("api/heats/{h:guid}/vertical/athletes/{ha:guid}/attempts/last", (Guid h, Guid ha, State state) => state.Write(h, "VerticalAttempt", heat =>
            state.VerticalAttempts.Remove(AttemptsOf(state, state.RowOf(heat, ha).Id).LastOrDefault()
                ?? throw new DomainException("The athlete has no attempt to take back."))));

        app.MapPut("api/heats/{h:guid}/vertical/athletes/{ha:guid}/status", (Guid h, Guid ha, StatusBody body, State state) => state.Write(h, "VerticalStatus", heat =>
            state.RowOf(heat, ha).SetParticipationStatus(body.Status.To<ParticipationStatus>(), body.Reason)));

        app.MapPut("api/heats/{h:guid}/vertical/athletes/{ha:guid}/out-of-competition", (Guid h, Guid ha, OutOfCompetitionBody body, State state) =>
            state.Write(h, "VerticalStatus", heat => state.RowOf(heat, ha).SetOutOfCompetition(body.OutOfCompetition)));

        // The ranks of the standing are written on the rows.
        app.MapPost("api/heats/{h:guid}/vertical/close", (Guid h, State state) => state.Write(h, "HeatClosed", heat =>
        {
            foreach (var (row, info) in Standing(state, heat).Rows)
                if (info.Rank is int rank) row.SetRank(rank); else row.ClearRank();
            if (heat.Status == HeatStatus.InProgress) heat.MarkReadyToClose();
            heat.Close(DateTimeOffset.UtcNow);
        }));

        app.MapPut("api/heats/{h:guid}/vertical/bar", (Guid h, BarBody body, State state) =>
            state.Write(h, "Bar", heat => SetBar(state, heat, body.HeightCentimetres)));

        // Along the schedule when there is one (up to the first height above, or one step when none
        // is above; down to the highest below), else by the step; from the height the screen showed.
        app.MapPost("api/heats/{h:guid}/vertical/bar/move", (Guid h, MoveBody body, State state) => state.Write(h, "Bar", heat =>
        {
            var from = body.FromCentimetres ?? heat.BarHeightCentimetres ?? 0;
            var heights = heat.BarHeights();
            var bar = heights.Count == 0 ? from + Math.Sign(body.Direction) * body.StepCentimetres
                : body.Direction > 0 ? heights.Where(x => x > from).DefaultIfEmpty(from + body.StepCentimetres).First()
                : heights.Where(x => x < from).DefaultIfEmpty(0).Max();
            if (bar <= 0) throw new DomainException("The bar cannot go lower.");
            SetBar(state, heat, bar);
        }));

        app.MapPut("api/heats/{h:guid}/vertical/heights", (Guid h, HeightsBody body, State state) => state.Write(h, "Bar", heat =>
        {
            if (BarRaise.CheckSchedule(body.Heights, MinimumStep(state, heat)) is { } why) throw new DomainException(why);
            heat.SetBarSchedule(body.Heights);
        }));

        app.MapPut("api/heats/{h:guid}/vertical/initial-heights", (Guid h, InitialHeightsBody body, State state) => state.Write(h, "InitialHeights", heat =>
        {
            foreach (var x in body.InitialHeights) state.RowOf(heat, x.HeatAthleteId).SetInitialHeight(x.HeightCentimetres);
        }));

        // Only for athletes tied for first once nobody is left jumping; the bar goes to the start height.
        app.MapPost("api/heats/{h:guid}/vertical/jump-off", (Guid h, JumpOffBody body, State state) => state.Write(h, "JumpOff", heat =>
        {
            InProgress(heat);
            var standing = Standing(state, heat);
            if (!standing.JumpOffAvailable) throw new DomainException("A jump-off is only for athletes tied for first, once nobody is left jumping.");
            var jumpOff = new JumpOffState(new VerticalJumpOff(Guid.NewGuid(), h, body.StartHeightCentimetres, body.StepCentimetres), standing.Tied, []);
            heat.SetBar(jumpOff.Plan().NextHeightCentimetres);
            state.JumpOffs[h] = jumpOff;
        }));

        // An athlete due in the round jumps at the round's bar; the planner moves the bar on.
        app.MapPost("api/heats/{h:guid}/vertical/jump-off/attempts", (Guid h, JumpOffAttemptBody body, State state) => state.Write(h, "JumpOff", heat =>
        {
            InProgress(heat);
            var jumpOff = state.JumpOffs.GetValueOrDefault(h) ?? throw new DomainException("No jump-off has been started.");
            var plan = jumpOff.Plan();
            if (plan.IsDecided || !plan.Pending.Contains(body.HeatAthleteId)) throw new DomainException("The athlete is not due in the jump-off.");
            var attempt = new JumpOffAttempt(Guid.NewGuid(), body.HeatAthleteId, plan.CurrentRound, plan.NextHeightCentimetres,
                body.Outcome.To<VerticalAttemptOutcome>());
            heat.SetBar(jumpOff.Plan([.. jumpOff.Attempts, attempt]).NextHeightCentimetres);
            jumpOff.Attempts.Add(attempt);
        }));
    }

    private static void InProgress(Heat heat)
    {
        if (heat.Status != HeatStatus.InProgress) throw new DomainException("The flight is not in progress.");
    }

    private static List<VerticalAttempt> AttemptsOf(State state, Guid heatAthleteId) =>
        state.VerticalAttempts.Where(x => x.HeatAthleteId == heatAthleteId).ToList();

    private static List<VerticalAttemptRecord> Records(IEnumerable<VerticalAttempt> attempts) =>
        attempts.Select(x => new VerticalAttemptRecord(x.HeightCentimetres, x.AttemptNumber, x.Outcome)).ToList();

    private static int MinimumStep(State state, Heat heat)
    {
        var ev = state.EventOf(heat);
        return BarRaise.MinimumStep(state.Definitions[ev.EventDefinitionId].Code, ev.Name);
    }

    /// <summary>A new bar above the heights jumped so far keeps to BarRaise; null takes the bar off.</summary>
    private static void SetBar(State state, Heat heat, int? bar)
    {
        var heights = state.HeatAthletes.Values.Where(x => x.HeatId == heat.Id)
            .SelectMany(x => AttemptsOf(state, x.Id)).Select(x => x.HeightCentimetres).ToList();
        if (bar is int next && BarRaise.Check(heights, next, MinimumStep(state, heat)) is { } why) throw new DomainException(why);
        heat.SetBar(bar);
    }

    /// <summary>
    /// Each row's result (VerticalRankingService; a decided jump-off places those in it), who is tied
    /// for first (those of the jump-off once one is started), and whether a jump-off may start: two or
    /// more tied for first, no jump-off yet, and nobody active left who is not out.
    /// </summary>
    private static (List<(HeatAthlete Row, VerticalRankingResult Result)> Rows, IReadOnlyList<Guid> Tied, bool JumpOffAvailable,
        JumpOffState? JumpOff, JumpOffPlan? Plan) Standing(State state, Heat heat)
    {
        var rows = state.HeatAthletes.Values.Where(x => x.HeatId == heat.Id).OrderBy(x => x.StartingPosition).ToList();
        var results = Ranking.Rank(rows.Select(r => new VerticalRankingInput(r.Id, Records(AttemptsOf(state, r.Id)),
            r.ParticipationStatus, r.OutOfCompetition)).ToList()).ToDictionary(x => x.HeatAthleteId);
        var jumpOff = state.JumpOffs.GetValueOrDefault(heat.Id);
        var plan = jumpOff?.Plan();
        var placed = plan is { IsDecided: true } ? plan.Placements.ToDictionary(x => x.HeatAthleteId, x => x.Rank) : [];
        var standing = rows.Select(r => (r, placed.TryGetValue(r.Id, out var rank) ? results[r.Id] with { Rank = rank } : results[r.Id])).ToList();
        var tied = results.Values.Where(x => x.Rank == 1).Select(x => x.HeatAthleteId).ToList();
        var jumping = rows.Any(r => r.ParticipationStatus == ParticipationStatus.Active && !Ranking.IsEliminated(Records(AttemptsOf(state, r.Id))));
        return (standing, jumpOff?.Participants ?? tied, jumpOff is null && tied.Count >= 2 && !jumping, jumpOff, plan);
    }

    private static Api.VerticalHeatInfo Read(State state, Heat heat)
    {
        var standing = Standing(state, heat);
        var athletes = standing.Rows.Select(x =>
        {
            var (row, result) = x;
            var registration = state.RegistrationOf(row);
            var athlete = state.Athletes[registration.AthleteId];
            var attempts = AttemptsOf(state, row.Id).OrderBy(a => a.HeightCentimetres).ThenBy(a => a.AttemptNumber).ToList();
            return new Api.VerticalAthleteInfo(row.Id, athlete.FirstName, athlete.LastName, registration.Bib ?? string.Empty, row.StartingPosition,
                row.ParticipationStatus.To<Api.ParticipationStatus>(), row.OutOfCompetition, row.StatusReason ?? string.Empty,
                Ranking.IsEliminated(Records(attempts)),
                attempts.Where(a => a.Outcome == VerticalAttemptOutcome.Cleared).Max(a => (int?)a.HeightCentimetres), result.Rank,
                attempts.Select(a => new Api.VerticalAttemptInfo(a.HeightCentimetres, a.AttemptNumber, a.Outcome.To<Api.VerticalAttemptOutcome>())).ToList(),
                row.QualificationMark.To<Api.QualificationMark>(), state.ClubOf(registration), row.InitialHeightCentimetres,
                attempts.FirstOrDefault()?.HeightCentimetres, registration.YellowCards, athlete.Nationality ?? string.Empty);
        }).ToList();

        var jumpOff = standing.JumpOff is { } j && standing.Plan is { } plan
            ? new Api.JumpOffInfo(j.JumpOff.StartHeightCentimetres, j.JumpOff.StepCentimetres, plan.IsDecided, plan.WinnerId,
                plan.CurrentRound, plan.NextHeightCentimetres, plan.Remaining, plan.Pending,
                plan.Placements.Select(p => new Api.JumpOffPlacementInfo(p.HeatAthleteId, p.Rank)).ToList(),
                j.Attempts.Select(a => new Api.JumpOffAttemptInfo(a.HeatAthleteId, a.Round, a.HeightCentimetres, a.Outcome.To<Api.VerticalAttemptOutcome>())).ToList())
            : null;
        // No jump-off goes out as null, as the view model reads it.
        return new Api.VerticalHeatInfo(heat.Id, heat.Status.To<Api.HeatStatus>(), heat.ResultStatus.To<Api.ResultStatus>(),
            standing.Tied, standing.JumpOffAvailable, jumpOff!, athletes, heat.BarHeightCentimetres, heat.BarHeights());
    }

    private sealed record AttemptBody(Guid HeatAthleteId, int HeightCentimetres, Api.VerticalAttemptOutcome Outcome);
    private sealed record StatusBody(Api.ParticipationStatus Status, string? Reason);
    private sealed record OutOfCompetitionBody(bool OutOfCompetition);
    private sealed record BarBody(int? HeightCentimetres);
    private sealed record MoveBody(int Direction, int StepCentimetres, int? FromCentimetres);
    private sealed record HeightsBody(List<int> Heights);
    private sealed record InitialHeightsBody(List<InitialHeight> InitialHeights);
    private sealed record InitialHeight(Guid HeatAthleteId, int? HeightCentimetres);
    private sealed record JumpOffBody(int StartHeightCentimetres, int StepCentimetres);
    private sealed record JumpOffAttemptBody(Guid HeatAthleteId, Api.VerticalAttemptOutcome Outcome);
}
