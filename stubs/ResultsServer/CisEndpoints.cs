// Stand-in for the results server (not part of this product): the CIS reads - the timetable, the heats running now, and a round's results with their summary.
using System.Globalization;
using EvnoVik.Desktop.Core.Cis;
using EvnoVik.Desktop.Core.Results;
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results.Field;
using EvnoVik.Domain.Results.Track;
using EvnoVik.Domain.Results.Vertical;
using Api = EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Stubs;

public static class CisEndpoints
{
    public static void MapCis(this WebApplication app)
    {
        app.MapGet("api/competitions/{c:guid}/cis", (Guid c, State state) =>
        {
            lock (state.Gate) return Cis(state, c);
        });

        app.MapGet("api/competition-events/{e:guid}/rounds/{n:int}/results", (Guid e, int n, State state) =>
        {
            lock (state.Gate)
            {
                var ev = state.Events[e];
                var round = state.Rounds.Values.SingleOrDefault(r => r.CompetitionEventId == e && r.Number == n)
                    ?? throw new KeyNotFoundException("The event has no such round.");
                var discipline = state.Definitions[ev.EventDefinitionId].DisciplineType;
                var heats = state.HeatsOf(round);
                var rows = heats.SelectMany(h => RowsOf(state, h)).ToList();
                // Each heat ranked on its own; the summary ranks them together (track: by time, then heat rank).
                var heatRanks = heats.SelectMany(h => Ranks(state, discipline, RowsOf(state, h))).ToDictionary(x => x.Key, x => x.Value);
                var summaryRanks = Ranks(state, discipline, rows, heatRanks);
                var results = heats.Select(h =>
                {
                    var vertical = discipline == DisciplineType.VerticalJump;
                    var grid = vertical ? Grid(state, h) : null;
                    return new HeatResultsInfo(h.Id, h.Number, h.Status.To<Api.HeatStatus>(),
                        Ordered(RowsOf(state, h), heatRanks).Select(r => Row(state, discipline, r, heatRanks[r.Id], grid)).ToList(),
                        vertical ? h.BarHeightCentimetres : null, vertical && h.BarHeights().Count > 0 ? h.BarHeights() : null, grid);
                }).ToList();
                return new RoundWithSummaryInfo(
                    new RoundResultsInfo(discipline.To<Api.DisciplineType>(), results, heats.Count > 0 && heats.All(h => h.Status == HeatStatus.Closed)),
                    Ordered(rows, summaryRanks).Select(r => Row(state, discipline, r, summaryRanks[r.Id], null)).ToList());
            }
        });
    }

    /// <summary>One timetable row per event round, by time; one running entry per heat in progress, oldest start first.</summary>
    private static CisInfo Cis(State state, Guid c)
    {
        _ = state.Competitions[c];
        var rounds = state.Rounds.Values.Select(r => (Round: r, Event: state.Events[r.CompetitionEventId]))
            .Where(x => x.Event.CompetitionId == c)
            .OrderBy(x => x.Round.ScheduledDate ?? x.Event.ScheduledDate).ThenBy(x => x.Round.ScheduledTime ?? x.Event.ScheduledTime)
            .ThenBy(x => x.Event.Name).ThenBy(x => x.Round.Number)
            .ToList();
        var timetable = rounds.Select(x =>
        {
            var heats = state.HeatsOf(x.Round);
            return new TimetableRowInfo(x.Event.Id, x.Event.Name, DisciplineOf(state, x.Event).To<Api.DisciplineType>(), x.Round.Number,
                x.Round.Name, rounds.Count(o => o.Event.Id == x.Event.Id), x.Round.ScheduledDate ?? x.Event.ScheduledDate,
                x.Round.ScheduledTime ?? x.Event.ScheduledTime, heats.Count, heats.Any(h => h.Status == HeatStatus.Closed),
                heats.Count > 0 && heats.All(h => h.Status == HeatStatus.Closed));
        }).ToList();
        var running = rounds.SelectMany(x => state.HeatsOf(x.Round).Where(h => h.Status == HeatStatus.InProgress).Select(h => (x.Round, x.Event, Heat: h)))
            .OrderBy(x => x.Heat.ActualStart)
            .Select(x => Running(state, x.Event, x.Round, x.Heat))
            .ToList();
        return new CisInfo(timetable, running);
    }

    private static CisHeatInfo Running(State state, CompetitionEvent ev, Round round, Heat heat)
    {
        var discipline = DisciplineOf(state, ev);
        var rows = RowsOf(state, heat);
        var ranks = Ranks(state, discipline, rows);
        CisAthleteInfo? Athlete(Guid? id) => id is { } x ? AthleteOf(state, discipline, state.HeatAthletes[x], ranks[x]) : null;
        CisAthleteInfo? last = null, now = null, next = null;
        var mark = CisMark.None;
        string? roundText = null, bar = null;
        List<CisAthleteInfo>? later = null;
        if (discipline == DisciplineType.VerticalJump)
        {
            var (stillIn, up) = state.VerticalTurnOf(heat);
            var height = heat.BarHeightCentimetres;
            now = Athlete(up.FirstOrDefault()?.Id);
            next = Athlete(up.Skip(1).FirstOrDefault()?.Id);
            last = Athlete(state.VerticalAttempts.LastOrDefault(a => rows.Any(r => r.Id == a.HeatAthleteId))?.HeatAthleteId);
            bar = height is { } h ? Measure.Format(h) : null;
            later = stillIn.Where(r => height is { } b && r.InitialHeightCentimetres > b)
                .Select(r => AthleteOf(state, discipline, r, ranks[r.Id]) with { Result = Measure.Format(r.InitialHeightCentimetres!.Value), Rank = string.Empty })
                .ToList();
            mark = height is null || up.Count > 0 ? CisMark.None : stillIn.Count > 0 ? CisMark.BarUp : CisMark.EndOfFlight;
        }
        else if (discipline is not (DisciplineType.Track or DisciplineType.Relay))
        {
            var flight = state.FieldFlightOf(heat);
            var (rules, plan) = (flight.Rules, flight.Plan);
            now = Athlete(plan.NextUp);
            next = Athlete(plan.Pending.Skip(1).Cast<Guid?>().FirstOrDefault());
            last = Athlete(state.FieldAttempts.LastOrDefault(a => rows.Any(r => r.Id == a.HeatAthleteId))?.HeatAthleteId);
            roundText = plan.CurrentRound?.ToString(CultureInfo.InvariantCulture);
            // A round nobody has thrown in yet follows the end of the one before, or the regroup after it.
            mark = plan.Phase == FieldPhase.Completed ? CisMark.EndOfFlight
                : plan.CurrentRound > 1 && plan.Pending.Count == plan.Order.Count
                    ? rules.RegroupPoints.Any(p => p.Round == plan.CurrentRound - 1) ? CisMark.Regroup : CisMark.EndOfRound
                    : CisMark.None;
        }

        var clock = heat is { AttemptClockStartedAt: { } at, AttemptClockSeconds: { } seconds, AttemptClockHeatAthleteId: { } clocked }
            && state.HeatAthletes.TryGetValue(clocked, out var clockedRow)
            ? new AttemptClockInfo(clocked, state.RegistrationOf(clockedRow).Bib ?? string.Empty, NameOf(state, clockedRow), seconds, at,
                seconds - (DateTimeOffset.UtcNow - at).TotalSeconds)
            : null;
        return new CisHeatInfo(ev.Id, round.Number, heat.Number, ev.Name, round.Name, state.HeatsOf(round).Count,
            discipline.To<Api.DisciplineType>(), last, now, next, mark, roundText!, bar!, clock,
            discipline == DisciplineType.VerticalJump ? heat.BarHeights() : null, heat.BarHeightCentimetres, later);
    }

    private static List<HeatAthlete> RowsOf(State state, Heat heat) =>
        state.HeatAthletes.Values.Where(r => r.HeatId == heat.Id).OrderBy(r => r.StartingPosition).ToList();

    private static DisciplineType DisciplineOf(State state, CompetitionEvent ev) => state.Definitions[ev.EventDefinitionId].DisciplineType;

    private static string NameOf(State state, HeatAthlete row) => state.Athletes[state.RegistrationOf(row).AthleteId].FullName();

    private static List<FieldAttempt> FieldOf(State state, HeatAthlete row) =>
        state.FieldAttempts.Where(a => a.HeatAthleteId == row.Id).OrderBy(a => a.AttemptNumber).ToList();

    private static List<VerticalAttempt> VerticalOf(State state, HeatAthlete row) =>
        state.VerticalAttempts.Where(a => a.HeatAthleteId == row.Id).OrderBy(a => a.HeightCentimetres).ThenBy(a => a.AttemptNumber).ToList();

    private static List<VerticalAttemptRecord> Records(State state, HeatAthlete row) =>
        VerticalOf(state, row).Select(a => new VerticalAttemptRecord(a.HeightCentimetres, a.AttemptNumber, a.Outcome)).ToList();

    /// <summary>The ranks by the Domain's services; track across heats goes by time, then the heat ranks given.</summary>
    private static Dictionary<Guid, int?> Ranks(State state, DisciplineType discipline, IReadOnlyList<HeatAthlete> rows,
        IReadOnlyDictionary<Guid, int?>? heatRanks = null)
    {
        IEnumerable<(Guid Id, int? Rank)> ranked = discipline switch
        {
            DisciplineType.Track or DisciplineType.Relay => Track(),
            DisciplineType.VerticalJump => new VerticalRankingService().Rank(rows.Select(r =>
                new VerticalRankingInput(r.Id, Records(state, r), r.ParticipationStatus, r.OutOfCompetition)).ToList()).Select(x => (x.HeatAthleteId, x.Rank)),
            _ => new FieldRankingService().Rank(rows.Select(r => new FieldRankingInput(r.Id,
                FieldOf(state, r).Where(a => a.Outcome == FieldAttemptOutcome.Valid).Select(a => a.DistanceCentimetres!.Value).ToList(),
                r.ParticipationStatus, r.OutOfCompetition)).ToList()).Select(x => (x.HeatAthleteId, x.Rank)),
        };
        var ranks = rows.ToDictionary(r => r.Id, _ => (int?)null);
        foreach (var (id, rank) in ranked) ranks[id] = rank;
        return ranks;

        IEnumerable<(Guid, int?)> Track()
        {
            var inputs = rows.Where(r => state.TrackResults.ContainsKey(r.Id)).Select(r =>
            {
                var t = state.TrackResults[r.Id];
                return new TrackRankingInput(r.Id, t.DisplayTimeMilliseconds, t.FinishOrder, r.ParticipationStatus, r.OutOfCompetition,
                    t.RawTimeMicroseconds, r.HeatId, heatRanks?.GetValueOrDefault(r.Id));
            }).ToList();
            var service = new TrackRankingService();
            return (heatRanks is null ? service.RankHeat(inputs) : service.RankAcrossHeats(inputs)).Select(x => (x.HeatAthleteId, x.Rank));
        }
    }

    private static IEnumerable<HeatAthlete> Ordered(IEnumerable<HeatAthlete> rows, IReadOnlyDictionary<Guid, int?> ranks) =>
        rows.OrderBy(r => ranks[r.Id] ?? int.MaxValue);

    /// <summary>The bar heights the flight has jumped at, and the bar it is at.</summary>
    private static List<int> Grid(State state, Heat heat) =>
        RowsOf(state, heat).SelectMany(r => VerticalOf(state, r)).Select(a => a.HeightCentimetres)
            .Concat(heat.BarHeightCentimetres is { } bar ? [bar] : []).Distinct().Order().ToList();

    private static string Best(State state, DisciplineType discipline, HeatAthlete row) => discipline switch
    {
        DisciplineType.Track or DisciplineType.Relay => state.TrackResults.TryGetValue(row.Id, out var t) ? TrackTime.Format(t.DisplayTimeMilliseconds) : string.Empty,
        DisciplineType.VerticalJump => VerticalOf(state, row).Where(a => a.Outcome == VerticalAttemptOutcome.Cleared).Max(a => (int?)a.HeightCentimetres) is { } h ? Measure.Format(h) : string.Empty,
        _ => FieldOf(state, row).Max(a => a.DistanceCentimetres) is { } d ? Measure.Format(d) : string.Empty,
    };

    private static CisAthleteInfo AthleteOf(State state, DisciplineType discipline, HeatAthlete row, int? rank) =>
        new(state.RegistrationOf(row).Bib ?? string.Empty, NameOf(state, row), Best(state, discipline, row),
            rank?.ToString(CultureInfo.InvariantCulture) ?? string.Empty, state.ClubOf(state.RegistrationOf(row)));

    private static ResultRowInfo Row(State state, DisciplineType discipline, HeatAthlete row, int? rank, IReadOnlyList<int>? grid)
    {
        var athlete = AthleteOf(state, discipline, row, rank);
        var note = AthleteStatusText.For(row.ParticipationStatus.To<Api.ParticipationStatus>(), row.StatusReason, row.OutOfCompetition,
            null, row.QualificationMark.To<Api.QualificationMark>());
        static string Wind(decimal? wind) => wind?.ToString("+0.0;-0.0;0.0", CultureInfo.InvariantCulture) ?? string.Empty;
        switch (discipline)
        {
            case DisciplineType.Track or DisciplineType.Relay:
                var wind = state.TrackResults.GetValueOrDefault(row.Id)?.Wind ?? state.Heats[row.HeatId].Wind;
                return new(rank, athlete.Bib, athlete.Name, row.Lane, athlete.Result, string.Empty, Wind(wind), note, Club: athlete.Club);
            case DisciplineType.VerticalJump:
                var attempts = VerticalOf(state, row);
                var marks = (grid ?? Grid(state, state.Heats[row.HeatId])).Select(h => string.Concat(attempts.Where(a => a.HeightCentimetres == h)
                    .Select(a => a.Outcome switch { VerticalAttemptOutcome.Cleared => "o", VerticalAttemptOutcome.Failed => "x", _ => "-" }))).ToList();
                return new(rank, athlete.Bib, athlete.Name, null, athlete.Result, string.Join("  ", marks.Where(m => m.Length > 0)), string.Empty, note,
                    StartHeight: row.InitialHeightCentimetres is { } start ? Measure.Format(start) : string.Empty, HeightMarks: marks, Club: athlete.Club);
            default:
                var field = FieldOf(state, row);
                var best = field.Where(a => a.Outcome == FieldAttemptOutcome.Valid).MaxBy(a => a.DistanceCentimetres);
                return new(rank, athlete.Bib, athlete.Name, null, athlete.Result, string.Join("  ", field.Select(a => a.Outcome switch
                {
                    FieldAttemptOutcome.Valid => Measure.Format(a.DistanceCentimetres!.Value),
                    FieldAttemptOutcome.Foul => "X",
                    _ => "-",
                })), Wind(best?.Wind), note, Club: athlete.Club);
        }
    }
}
