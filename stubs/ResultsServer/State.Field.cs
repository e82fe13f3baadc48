// Stand-in for the results server (not part of this product): a field flight's attempts, ranking and plan of rounds.
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results;
using EvnoVik.Domain.Results.Field;
using EvnoVik.Domain.Results.Vertical;

namespace EvnoVik.Stubs;

/// <summary>A field flight as the Domain sees it: its rows in starting order, their attempts, the ranking and the plan.</summary>
public sealed record FieldFlight(IReadOnlyList<HeatAthlete> Rows, ILookup<Guid, FieldAttempt> Attempts,
    FieldCompetitionRules Rules, FieldRoundPlan Plan, IReadOnlyDictionary<Guid, FieldRankingResult> Ranking);

public sealed partial class State
{
    /// <summary>The flight's ranking (<see cref="FieldRankingService"/>) and plan (<see cref="FieldRoundPlanner"/>, under the round's rules, else the event's).</summary>
    public FieldFlight FieldFlightOf(Heat heat)
    {
        var rows = HeatAthletes.Values.Where(x => x.HeatId == heat.Id).OrderBy(x => x.StartingPosition).ToList();
        var ids = rows.Select(x => x.Id).ToHashSet();
        var attempts = FieldAttempts.Where(a => ids.Contains(a.HeatAthleteId)).OrderBy(a => a.AttemptNumber).ToLookup(a => a.HeatAthleteId);
        var round = Rounds[heat.RoundId];
        var rules = (round.AttemptRules.IsSet ? round.AttemptRules : EventOf(heat).AttemptRules).ToFieldRules();
        var plan = new FieldRoundPlanner().Plan(rows.Select(r => new FieldAthleteState(r.Id, r.StartingPosition, r.ParticipationStatus,
            attempts[r.Id].Select(a => new FieldAttemptRecord(a.AttemptNumber, a.Outcome, a.DistanceCentimetres)).ToList(), r.UnderProtest)).ToList(), rules);
        var ranking = new FieldRankingService().Rank(rows.Select(r => new FieldRankingInput(r.Id,
            attempts[r.Id].Where(a => a.Outcome == FieldAttemptOutcome.Valid).Select(a => a.DistanceCentimetres!.Value).ToList(),
            r.ParticipationStatus, r.OutOfCompetition)).ToList());
        return new FieldFlight(rows, attempts, rules, plan, ranking.ToDictionary(x => x.HeatAthleteId));
    }

    /// <summary>
    /// Who is up for the attempt clock, and the seconds the rule gives them (<see cref="AttemptTime"/>);
    /// nobody outside a jump, throw or vertical flight.
    /// </summary>
    public (HeatAthlete? Up, int? Seconds) ClockTurnOf(Heat heat)
    {
        var ev = EventOf(heat);
        var definition = Definitions[ev.EventDefinitionId];
        var discipline = definition.DisciplineType;
        if (discipline == DisciplineType.VerticalJump)
        {
            // The vertical rule counts the athletes still in; the one up's own attempts tell the rest.
            var (stillIn, turn) = VerticalTurnOf(heat);
            if (turn.FirstOrDefault() is not { } next) return (null, null);
            var lastJump = VerticalAttempts.Where(a => HeatAthletes[a.HeatAthleteId].HeatId == heat.Id && a.RecordedAt is not null).MaxBy(a => a.RecordedAt);
            return (next, AttemptTime.Seconds(discipline, BarRaise.IsPoleVault(definition.Code, ev.Name), ev.ParentEventId is not null,
                stillIn.Count, lastJump?.HeatAthleteId == next.Id, !VerticalAttempts.Any(a => a.HeatAthleteId == next.Id)));
        }
        if (discipline is not (DisciplineType.HorizontalJump or DisciplineType.Throw)) return (null, null);
        var flight = FieldFlightOf(heat);
        if (flight.Plan.NextUp is not { } up) return (null, null);
        var taken = flight.Attempts[up].ToList();
        // One attempt right after another when the one up also made the flight's last attempt.
        var last = flight.Attempts.SelectMany(x => x).Where(a => a.RecordedAt is not null).MaxBy(a => a.RecordedAt);
        var seconds = AttemptTime.Seconds(discipline, poleVault: false, combinedEvent: ev.ParentEventId is not null,
            left: flight.Rules.TotalAttempts - taken.Count, consecutive: last?.HeatAthleteId == up, firstAttempt: taken.Count == 0);
        return (HeatAthletes[up], seconds);
    }
}
