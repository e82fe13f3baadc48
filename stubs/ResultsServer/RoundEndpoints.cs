// Stand-in for the results server (not part of this product): an event's rounds, the next round and the wind flag.
using EvnoVik.Desktop.Core.Results;
using EvnoVik.Domain.Common;
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results.Field;
using EvnoVik.Domain.Results.Qualification;
using EvnoVik.Domain.Results.Track;
using Api = EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Stubs;

public static class RoundEndpoints
{
    private sealed record AddRoundBody(int HeatCount, string? Name, QualificationRules Qualification);
    private sealed record NextRoundBody(List<Api.NextRoundSelectionInfo> Athletes, bool Draw);
    private sealed record WindBody(bool? Measured);

    public static void MapRounds(this WebApplication app)
    {
        app.MapGet("api/competition-events/{e:guid}/rounds", (Guid e, State state) =>
        {
            lock (state.Gate)
            {
                _ = state.Events[e];
                return state.Rounds.Values.Where(r => r.CompetitionEventId == e).OrderBy(r => r.Number)
                    .Select(r => new Api.RoundInfo(r.Id, r.Number, r.Type.ToString(), r.Name, state.HeatsOf(r).Count, state.Finished(r)))
                    .ToList();
            }
        });

        // The rules say who goes from the last round into the new one, so they are the last round's.
        app.MapPost("api/competition-events/{e:guid}/rounds", (Guid e, AddRoundBody body, HttpContext ctx, State state) =>
        {
            if (!ctx.User.IsInRole("Administrator")) return Results.StatusCode(StatusCodes.Status403Forbidden);
            lock (state.Gate)
            {
                var ev = state.Events[e];
                if (body.HeatCount < 1) throw new DomainException("A round has one heat or more.");
                var last = state.Rounds.Values.Where(r => r.CompetitionEventId == e).MaxBy(r => r.Number);
                var type = body.HeatCount == 1 ? RoundType.Final : RoundType.Semifinal;
                var round = new Round(Guid.NewGuid(), e, (last?.Number ?? 0) + 1, type, body.Name ?? type.ToString());
                last?.SetQualificationRules(body.Qualification);
                state.Rounds.Add(round.Id, round);
                for (var n = 1; n <= body.HeatCount; n++)
                {
                    var heat = new Heat(Guid.NewGuid(), round.Id, n);
                    state.Heats.Add(heat.Id, heat);
                }

                state.Changed("RoundAdded", ev.CompetitionId, ev.Id);
            }

            return Results.NoContent();
        });

        app.MapGet("api/rounds/{r:guid}/next-round", (Guid r, State state) =>
        {
            lock (state.Gate)
                return Proposal(state, state.Rounds[r]);
        });

        app.MapPost("api/rounds/{r:guid}/next-round", (Guid r, NextRoundBody body, State state) =>
        {
            lock (state.Gate)
            {
                var round = state.Rounds[r];
                var ev = state.Events[round.CompetitionEventId];
                if (!state.Finished(round)) throw new DomainException("The round has not finished: close every heat first.");
                var next = NextOf(state, round) ?? throw new DomainException("The event has no next round.");
                var heats = state.HeatsOf(next);
                if (heats.Count == 0) throw new DomainException("The next round has no heats.");

                var (rows, ranks, suggested) = Suggest(state, round);
                var chosen = body.Athletes.Select(x =>
                {
                    var row = rows.SingleOrDefault(y => y.Id == x.HeatAthleteId) ?? throw new KeyNotFoundException("The athlete is not in the round.");
                    var mark = suggested[row.Id] is not QualificationMark.None and var rule ? rule
                        : x.Mark is Api.QualificationMark.Referee or Api.QualificationMark.Jury or Api.QualificationMark.Draw ? x.Mark.Value.To<QualificationMark>()
                        : throw new DomainException($"{state.Athletes[state.RegistrationOf(row).AthleteId].FullName()} did not qualify by the rules: qR, qJ or qD is needed.");
                    return (Row: row, Mark: mark);
                }).OrderBy(x => ranks.GetValueOrDefault(x.Row.Id) ?? int.MaxValue).ToList();

                var lanes = state.Definitions[ev.EventDefinitionId].DisciplineType is DisciplineType.Track or DisciplineType.Relay;
                if (lanes && (chosen.Count + heats.Count - 1) / heats.Count > ev.LaneCount)
                    throw new DomainException("More athletes than lanes in a heat of the next round.");

                // The started heats first, so that their refusal changes nothing.
                foreach (var heat in heats.OrderByDescending(h => h.Status)) heat.SyncReadiness(0);
                foreach (var old in state.HeatAthletes.Values.Where(x => heats.Any(h => h.Id == x.HeatId)).ToList())
                    state.HeatAthletes.Remove(old.Id);
                foreach (var row in rows) row.SetQualification(QualificationMark.None, ranks.GetValueOrDefault(row.Id));
                foreach (var (row, mark) in chosen) row.SetQualification(mark, ranks.GetValueOrDefault(row.Id));

                // Seeded over the heats best first; with a draw, each heat's order (and so its lanes) is drawn.
                var placements = NextRoundDistribution.Serpentine([.. chosen.Select(x => x.Row.Id)], heats.Count);
                foreach (var group in placements.GroupBy(p => p.HeatIndex))
                {
                    var order = group.OrderBy(p => p.Position).Select(p => state.HeatAthletes[p.HeatAthleteId].EventEntryId).ToArray();
                    if (body.Draw) Random.Shared.Shuffle(order);
                    var heat = heats[group.Key];
                    var assigned = new LaneAssignmentService().AssignSequential(order, lanes ? ev.LaneCount : order.Length);
                    for (var i = 0; i < assigned.Count; i++)
                    {
                        var row = new HeatAthlete(Guid.NewGuid(), heat.Id, assigned[i].EventEntryId, i + 1, lanes ? assigned[i].Lane : null);
                        state.HeatAthletes.Add(row.Id, row);
                    }

                    heat.SyncReadiness(assigned.Count);
                }

                state.Changed("NextRoundGenerated", ev.CompetitionId, ev.Id);
                return Proposal(state, round);
            }
        });

        // Null sets the event back to its discipline's own rule; every reply reads it through WindPolicy.
        app.MapPut("api/competition-events/{e:guid}/wind", (Guid e, WindBody body, State state) =>
        {
            lock (state.Gate)
            {
                var ev = state.Events[e];
                ev.SetWindOverride(body.Measured);
                state.Changed("WindMeasuredChanged", ev.CompetitionId, ev.Id);
            }

            return Results.NoContent();
        });
    }

    private static Round? NextOf(State state, Round round) => state.Rounds.Values
        .Where(x => x.CompetitionEventId == round.CompetitionEventId && x.Number > round.Number).MinBy(x => x.Number);

    /// <summary>
    /// The round's athletes, their rank in the round, and the marks the round's rules give them:
    /// a track round by heat rank and time across the heats, another by rank and best mark.
    /// </summary>
    private static (List<HeatAthlete> Rows, Dictionary<Guid, int?> Ranks, IReadOnlyDictionary<Guid, QualificationMark> Marks) Suggest(State state, Round round)
    {
        var heats = state.HeatsOf(round);
        var rows = state.HeatAthletes.Values.Where(x => heats.Any(h => h.Id == x.HeatId)).ToList();
        var discipline = state.Definitions[state.Events[round.CompetitionEventId].EventDefinitionId].DisciplineType;
        if (discipline is DisciplineType.Track or DisciplineType.Relay)
        {
            var timed = rows.Where(x => state.TrackResults.ContainsKey(x.Id)).Select(x => (Row: x, Result: state.TrackResults[x.Id])).ToList();
            var ranks = new TrackRankingService().RankAcrossHeats([.. timed.Select(x => new TrackRankingInput(x.Row.Id,
                    x.Result.DisplayTimeMilliseconds, x.Result.FinishOrder, x.Row.ParticipationStatus, x.Row.OutOfCompetition,
                    x.Result.RawTimeMicroseconds, x.Row.HeatId, x.Row.Rank))])
                .ToDictionary(x => x.HeatAthleteId, x => x.Rank);
            var candidates = rows.Select(x => new QualificationCandidate(x.Id, x.Rank, ranks.GetValueOrDefault(x.Id), null, x.HeatId,
                state.TrackResults.TryGetValue(x.Id, out var t) ? t.RawTimeMicroseconds ?? t.DisplayTimeMilliseconds * 1000 : null)).ToList();
            return (rows, ranks, new QualificationService().AssignTrack(candidates, round.QualificationRules));
        }

        var fieldRanks = rows.ToDictionary(x => x.Id, x => x.Rank);
        var field = rows.Select(x => new QualificationCandidate(x.Id, x.Rank, x.Rank, Best(state, x.Id), x.HeatId)).ToList();
        return (rows, fieldRanks, new QualificationService().AssignField(field, round.QualificationRules));
    }

    private static int? Best(State state, Guid heatAthleteId) => state.FieldAttempts
        .Where(a => a.HeatAthleteId == heatAthleteId && a.Outcome == FieldAttemptOutcome.Valid).Max(a => a.DistanceCentimetres);

    private static Api.NextRoundProposalInfo Proposal(State state, Round round)
    {
        var next = NextOf(state, round);
        var (rows, ranks, suggested) = Suggest(state, round);
        var heatNumbers = state.HeatsOf(round).ToDictionary(h => h.Id, h => h.Number);
        var athletes = rows.OrderBy(x => ranks.GetValueOrDefault(x.Id) ?? int.MaxValue).ThenBy(x => heatNumbers[x.HeatId]).Select(x =>
        {
            var registration = state.RegistrationOf(x);
            var athlete = state.Athletes[registration.AthleteId];
            // Once the next round is made the mark given then shows; before, the rules' own.
            var mark = x.QualificationMark is not QualificationMark.None ? x.QualificationMark : suggested[x.Id];
            var result = state.TrackResults.TryGetValue(x.Id, out var t) ? TrackTime.Format(t.DisplayTimeMilliseconds)
                : Best(state, x.Id) is { } best ? Measure.Format(best) : null;
            return new Api.NextRoundAthleteInfo(x.Id, registration.Bib ?? string.Empty, athlete.FirstName, athlete.LastName,
                heatNumbers[x.HeatId], x.Rank, ranks.GetValueOrDefault(x.Id), result, mark.To<Api.QualificationMark>(), mark.ToText(),
                suggested[x.Id] is not QualificationMark.None);
        }).ToList();
        return new Api.NextRoundProposalInfo(round.Id, next?.Id, next is null ? 0 : state.HeatsOf(next).Count, state.Finished(round), athletes);
    }
}
