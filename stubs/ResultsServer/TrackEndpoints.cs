// Stand-in for the results server (not part of this product): track heats, and the life cycle and settings every heat shares.
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Common;
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results.Track;
using Api = EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Stubs;

public static class TrackEndpoints
{
    /// <summary>The rule a false start disqualifies by, and the one that makes the first in a combined event a warning.</summary>
    private const string FalseStartRule = "TR16.8";
    private const string CombinedFalseStartRule = "TR 39.8.3";

    public static void MapTrack(this WebApplication app)
    {
        app.MapGet("api/heats/{h:guid}", (Guid h, State state) =>
        {
            lock (state.Gate) return Info(state, state.Heats[h]);
        });

        // The life cycle, for a heat of any kind: a close from InProgress goes through ReadyToClose.
        app.MapPost("api/heats/{h:guid}/start", (Guid h, State state) => state.Write(h, "HeatStarted", heat => heat.Start(DateTimeOffset.UtcNow)));
        app.MapPost("api/heats/{h:guid}/close", (Guid h, State state) => state.Write(h, "HeatClosed", heat =>
        {
            if (heat.Status == HeatStatus.InProgress) heat.MarkReadyToClose();
            heat.Close(DateTimeOffset.UtcNow);
        }));
        // Reopening and confirming are for those who may confirm results, as the client offers them.
        app.MapPost("api/heats/{h:guid}/reopen", (Guid h, HttpContext ctx, State state) =>
            MayConfirm(ctx) ? state.Write(h, "HeatReopened", heat => heat.Reopen()) : Results.StatusCode(403));
        app.MapPost("api/heats/{h:guid}/results/checked", (Guid h, HttpContext ctx, State state) =>
            MayConfirm(ctx) ? state.Write(h, "ResultsChecked", heat => heat.MarkResultsChecked()) : Results.StatusCode(403));
        app.MapPost("api/heats/{h:guid}/results/official", (Guid h, HttpContext ctx, State state) =>
            MayConfirm(ctx) ? state.Write(h, "ResultsOfficial", heat => heat.MarkResultsOfficial()) : Results.StatusCode(403));

        app.MapGet("api/heats/{h:guid}/settings", (Guid h, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                return new Api.HeatSettingsInfo(heat.Wind, heat.HandTimed, heat.HeadReferee!, heat.Secretary!, heat.Remarks);
            }
        });

        // Null remarks leave the remarks as they are.
        app.MapPut("api/heats/{h:guid}/settings", (Guid h, Api.HeatSettingsInfo body, State state) => state.Write(h, "HeatSettingsChanged", heat =>
        {
            heat.SetSettings(body.Wind, body.HandTimed, body.HeadReferee, body.Secretary);
            if (body.Remarks is not null) heat.SetRemarks(body.Remarks);
        }));

        // The time is shown rounded up to the heat's precision; the time as given breaks ties.
        app.MapPut("api/heats/{h:guid}/results", (Guid h, ResultBody body, State state) => state.Write(h, "ResultChanged", heat =>
        {
            var row = state.RowOf(heat, body.HeatAthleteId);
            var source = body.Source is null ? ResultSource.Manual : Enum.TryParse<ResultSource>(body.Source, out var s) ? s : ResultSource.Imported;
            state.TrackResults[row.Id] = new TrackResult(Guid.NewGuid(), row.Id,
                TrackTimeRounding.RoundUp(body.DisplayTimeMilliseconds, state.PrecisionOf(heat)),
                (body.ResultMilliseconds ?? body.DisplayTimeMilliseconds) * 1000, body.FinishOrder, body.Wind, source);
            state.Rerank(heat);
        }));

        app.MapDelete("api/heats/{h:guid}/athletes/{ha:guid}/result", (Guid h, Guid ha, State state) => state.Write(h, "ResultChanged", heat =>
        {
            state.TrackResults.Remove(state.RowOf(heat, ha).Id);
            state.Rerank(heat);
        }));

        app.MapPut("api/heats/{h:guid}/athletes/{ha:guid}/status", (Guid h, Guid ha, StatusBody body, State state) => state.Write(h, "ResultChanged", heat =>
        {
            state.RowOf(heat, ha).SetParticipationStatus(body.Status.To<ParticipationStatus>(), body.Reason);
            state.Rerank(heat);
        }));

        app.MapPut("api/heats/{h:guid}/athletes/{ha:guid}/out-of-competition", (Guid h, Guid ha, OutOfCompetitionBody body, State state) =>
            state.Write(h, "ResultChanged", heat =>
            {
                state.RowOf(heat, ha).SetOutOfCompetition(body.OutOfCompetition);
                state.Rerank(heat);
            }));

        app.MapPut("api/heats/{h:guid}/reaction-times", (Guid h, ReactionTimesBody body, State state) => state.Write(h, "ResultChanged", heat =>
        {
            // All rows are found before any changes, so an unknown one changes nothing.
            var rows = body.ReactionTimes.Select(x => (Row: state.RowOf(heat, x.HeatAthleteId), x.ReactionTimeMilliseconds)).ToList();
            foreach (var (row, ms) in rows) row.SetReactionTime(ms);
        }));

        app.MapPut("api/heats/{h:guid}/photo-finish", async (Guid h, HttpRequest request, State state) =>
        {
            using var memory = new MemoryStream();
            await request.Body.CopyToAsync(memory);
            var picture = memory.ToArray();
            // The type is read from the bytes; anything but a JPEG or a PNG is refused by the picture itself.
            var type = HeatPhotoFinish.ContentTypeOf(picture) ?? string.Empty;
            return state.Write(h, "PhotoFinishChanged", heat =>
            {
                if (state.PhotoFinishes.TryGetValue(heat.Id, out var photo)) photo.Replace(type, picture, DateTimeOffset.UtcNow);
                else state.PhotoFinishes[heat.Id] = new HeatPhotoFinish(Guid.NewGuid(), heat.Id, type, picture, DateTimeOffset.UtcNow);
            });
        });

        // "P" is a protest, "L" a lane infringement; the reply says whether the mark is now on.
        app.MapPost("api/heats/{h:guid}/athletes/{ha:guid}/marks/{mark}/toggle", (Guid h, Guid ha, string mark, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                var row = state.RowOf(heat, ha);
                var on = mark switch
                {
                    "P" => !row.UnderProtest,
                    "L" => !row.LaneInfringement,
                    _ => throw new KeyNotFoundException($"There is no mark {mark}."),
                };
                if (mark == "P") row.SetMarks(null, on);
                else row.SetMarks(on, null);
                state.Changed("MarksChanged", heat);
                return Results.Ok(new { on });
            }
        });

        // Cards are the athlete's in the competition; the heat is where the card that excludes was given.
        app.MapPost("api/heats/{h:guid}/athletes/{ha:guid}/yellow-card", (Guid h, Guid ha, NoteBody body, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                var registration = state.RegistrationOf(state.RowOf(heat, ha));
                registration.AddYellowCard(body.Note, heat.Id);
                state.Changed("CardGiven", heat);
                return Results.Ok(new { yellowCards = registration.YellowCards });
            }
        });

        app.MapPost("api/heats/{h:guid}/athletes/{ha:guid}/red-card", (Guid h, Guid ha, NoteBody body, State state) =>
            state.Write(h, "CardGiven", heat => state.RegistrationOf(state.RowOf(heat, ha)).GiveRedCard(body.Note, heat.Id)));

        // The heat records its first false start; in a combined event that one is a warning, any
        // other false start disqualifies.
        app.MapPost("api/heats/{h:guid}/athletes/{ha:guid}/false-start", (Guid h, Guid ha, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                var row = state.RowOf(heat, ha);
                var warning = heat.WarnFalseStart(row.Id) && state.EventOf(heat).ParentEventId is not null;
                if (!warning)
                {
                    row.SetParticipationStatus(ParticipationStatus.Dq, FalseStartRule);
                    state.Rerank(heat);
                }

                state.Changed("ResultChanged", heat);
                return new Api.FalseStartInfo(!warning, warning ? CombinedFalseStartRule : FalseStartRule);
            }
        });

        app.MapGet("api/heats/{h:guid}/runners", (Guid h, State state) =>
        {
            lock (state.Gate)
            {
                var heat = state.Heats[h];
                var ev = state.EventOf(heat);
                var size = state.Definitions[ev.EventDefinitionId].TeamSize;
                var teams = state.RowsOf(heat).Select(row => new Api.RelayTeamRunnersInfo(row.Id, Enumerable.Range(1, size)
                    .Select(leg => state.TeamMembers.FirstOrDefault(m => m.HeatAthleteId == row.Id && m.Position == leg)?.AthleteId).ToList())).ToList();
                // Anyone of the competition who is not a team may run a leg.
                var candidates = state.Registrations.Values.Where(r => r.CompetitionId == ev.CompetitionId && !state.Athletes[r.AthleteId].IsTeam)
                    .Select(r => new Api.RelayRunnerChoice(r.AthleteId, state.Athletes[r.AthleteId].FullName(), r.Bib ?? string.Empty, state.ClubOf(r)))
                    .ToList();
                return new Api.RelayRunnersInfo(size, teams, candidates);
            }
        });

        app.MapPut("api/heats/{h:guid}/athletes/{ha:guid}/runners", (Guid h, Guid ha, RunnersBody body, State state) => state.Write(h, "RunnersChanged", heat =>
        {
            var row = state.RowOf(heat, ha);
            var runners = body.AthleteIds.Select(id => id is { } x ? state.Athletes[x].Id : (Guid?)null).ToList();
            if (runners.OfType<Guid>().GroupBy(x => x).Any(g => g.Count() > 1)) throw new DomainException("A runner cannot run two legs.");
            state.TeamMembers.RemoveAll(m => m.HeatAthleteId == row.Id);
            for (var leg = 1; leg <= runners.Count; leg++)
                if (runners[leg - 1] is { } runner) state.TeamMembers.Add(new HeatTeamMember(Guid.NewGuid(), row.Id, runner, leg));
        }));
    }

    private static bool MayConfirm(HttpContext ctx) => ctx.User.IsInRole("Secretary") || ctx.User.IsInRole("Administrator");

    private static Api.TrackHeatInfo Info(State state, Heat heat)
    {
        var ev = state.EventOf(heat);
        var definition = state.Definitions[ev.EventDefinitionId];
        var competition = state.Competitions[ev.CompetitionId];
        var athletes = state.RowsOf(heat).Select(row =>
        {
            var registration = state.RegistrationOf(row);
            var athlete = state.Athletes[registration.AthleteId];
            var result = state.TrackResults.GetValueOrDefault(row.Id);
            var members = state.TeamMembers.Where(m => m.HeatAthleteId == row.Id).OrderBy(m => m.Position).Select(m => state.Athletes[m.AthleteId].FullName());
            return new Api.TrackHeatAthleteInfo(row.Id, athlete.FirstName, athlete.LastName, registration.Bib ?? string.Empty, row.Lane,
                row.ParticipationStatus.To<Api.ParticipationStatus>(), row.OutOfCompetition, row.StatusReason!, result?.DisplayTimeMilliseconds,
                result?.FinishOrder, result?.Wind, row.Rank, row.QualificationMark.To<Api.QualificationMark>(), state.ClubOf(registration),
                string.Join(", ", members), row.ReactionTimeMilliseconds, registration.YellowCards, athlete.Nationality ?? string.Empty);
        }).ToList();
        return new Api.TrackHeatInfo(heat.Id, heat.Number, heat.Status.To<Api.HeatStatus>(), heat.ResultStatus.To<Api.ResultStatus>(),
            heat.ActualStart, heat.ActualFinish, athletes,
            WindPolicy.IsMeasured(ev.WindOverride, definition, competition.Indoor, competition.MeasureWind), definition.CanMeasureWind,
            state.PrecisionOf(heat).ToString());
    }

    private sealed record ResultBody(Guid HeatAthleteId, long DisplayTimeMilliseconds, long? ResultMilliseconds, int? FinishOrder, decimal? Wind, string? Source);
    private sealed record StatusBody(Api.ParticipationStatus Status, string? Reason);
    private sealed record OutOfCompetitionBody(bool OutOfCompetition);
    private sealed record ReactionTimesBody(List<Api.ReactionTimeInfo> ReactionTimes);
    private sealed record NoteBody(string? Note);
    private sealed record RunnersBody(List<Guid?> AthleteIds);
}
