/*
 * Replays queued operations that have not yet been sent onto a heat snapshot, so the heat reflects
 * what the device has recorded offline. Each of the three entry points copies the athlete list and
 * applies the operations in list order to the athlete with the matching heat athlete id. It then
 * recomputes the derived values: field heats go through the domain round planner and ranking
 * service, vertical heats through the domain ranking service, and track heats get places computed
 * locally. Operations for athletes not in the heat are skipped, and a new heat record is built
 * with with-expressions instead of modifying the input.
 */
namespace EvnoVik.Desktop.Core.Offline;

using System;
using System.Collections.Generic;
using System.Linq;

using EvnoVik.Desktop.Core.Api;

using DomainAttemptOutcome = EvnoVik.Domain.Results.Vertical.VerticalAttemptOutcome;

public static class OfflineHeatView
{
    // The wire enums mirror the domain enums name for name, so mapping by name is exact. Working on
    // the domain enums lets each result service run on the heat.
    private static TTo Map<TTo>(Enum value)
        where TTo : struct, Enum => Enum.Parse<TTo>(value.ToString());

    public static FieldHeatInfo Field(FieldHeatInfo heat, IReadOnlyList<QueuedOperation> waiting)
    {
        // An empty queue returns the same instance. A non-empty queue rebuilds the plan and ranks
        // even when none of its operations are field operations.
        if (waiting.Count == 0)
        {
            return heat;
        }

        List<FieldAthleteInfo> athletes = heat.Athletes.ToList();

        foreach (QueuedOperation op in waiting)
        {
            // The lookup is linear per operation, and FindIndex takes the first athlete if an id
            // appears more than once.
            int index = athletes.FindIndex(a => a.HeatAthleteId == op.HeatAthleteId);
            if (index < 0)
            {
                continue;
            }

            FieldAthleteInfo athlete = athletes[index];

            // A queued attempt replaces any attempt with the same number instead of adding a
            // second one, so re-sending attempt 3 overwrites it. The distance is kept only for
            // Valid outcomes, and the list is re-sorted by attempt number. Other kinds, or
            // operations missing a number or outcome, leave the athlete unchanged.
            if (op.Kind == OperationKind.FieldAttempt && op.AttemptNumber is { } number && op.FieldOutcome is { } outcome)
            {
                IEnumerable<FieldAttemptInfo> kept = athlete.Attempts.Where(x => x.AttemptNumber != number);
                List<FieldAttemptInfo> attempts = kept
                    .Append(new FieldAttemptInfo(number, outcome, outcome == FieldAttemptOutcome.Valid ? op.DistanceCentimetres : null, op.Wind))
                    .OrderBy(x => x.AttemptNumber)
                    .ToList();

                athletes[index] = athlete with { Attempts = attempts };
            }
            else if (op.Kind == OperationKind.FieldStatus && op.Status is { } status)
            {
                // Going back to Active clears the reason, so a stale withdrawal reason does not
                // linger.
                athletes[index] = athlete with { ParticipationStatus = status, StatusReason = status == ParticipationStatus.Active ? null : op.Reason };
            }
        }

        // Run the athletes through the domain result services to rebuild the round plan and the
        // ranking from the applied attempts.
        FieldRoundPlanInfo plan = heat.Plan;
        // The rules come from the heat's existing plan settings, and those settings are carried
        // through unchanged to the returned plan.
        var rules = new EvnoVik.Domain.Results.Field.FieldCompetitionRules(plan.TotalAttempts, plan.RegroupAfter, plan.FinalistCount, plan.RegroupBeforeLast);
        var roundPlan = new EvnoVik.Domain.Results.Field.FieldRoundPlanner().Plan(athletes.Select(a => new EvnoVik.Domain.Results.Field.FieldAthleteState(
            a.HeatAthleteId,
            a.StartingPosition,
            Map<EvnoVik.Domain.Athletes.ParticipationStatus>(a.ParticipationStatus),
            a.Attempts.Select(x => new EvnoVik.Domain.Results.Field.FieldAttemptRecord(x.AttemptNumber, Map<EvnoVik.Domain.Results.Field.FieldAttemptOutcome>(x.Outcome), x.DistanceCentimetres)).ToList(),
            a.UnderProtest)).ToList(), rules);

        // Only valid attempts feed the ranking, and each is expected to carry a distance because
        // the value is unwrapped with Value.
        Dictionary<Guid, EvnoVik.Domain.Results.Field.FieldRankingResult> ranks = new EvnoVik.Domain.Results.Field.FieldRankingService().Rank(athletes.Select(a =>
                new EvnoVik.Domain.Results.Field.FieldRankingInput(
                    a.HeatAthleteId,
                    a.Attempts.Where(x => x.Outcome == FieldAttemptOutcome.Valid).Select(x => x.DistanceCentimetres!.Value).ToList(),
                    Map<EvnoVik.Domain.Athletes.ParticipationStatus>(a.ParticipationStatus),
                    a.OutOfCompetition)).ToList())
            .ToDictionary(x => x.HeatAthleteId);

        // Max over nullable ints skips nulls and yields null when there is no valid attempt, so an
        // athlete with only fouls has no best distance. An athlete absent from the ranking result
        // gets a null rank.
        athletes = athletes.Select(a => a with
        {
            Rank = ranks.GetValueOrDefault(a.HeatAthleteId)?.Rank,
            BestDistanceCentimetres = a.Attempts
                .Where(x => x.Outcome == FieldAttemptOutcome.Valid)
                .Select(x => x.DistanceCentimetres)
                .Max(),
        })
            .ToList();

        // Only the fields the planner computes are overwritten, and the rest of the plan is kept
        // from the snapshot.
        return heat with
        {
            Athletes = athletes,
            Plan = plan with
            {
                Phase = Map<FieldPhase>(roundPlan.Phase),
                CurrentRound = roundPlan.CurrentRound,
                NextUp = roundPlan.NextUp,
                Order = roundPlan.Order,
                Pending = roundPlan.Pending,
                Advancing = roundPlan.Advancing,
                NotAdvanced = roundPlan.NotAdvanced,
                RegroupApplied = roundPlan.RegroupApplied,
            },
        };
    }

    public static VerticalHeatInfo Vertical(VerticalHeatInfo heat, IReadOnlyList<QueuedOperation> waiting)
    {
        // Unlike the field and track views, this one filters the queue to vertical kinds first, so
        // a queue holding only other kinds returns the heat unchanged.
        List<QueuedOperation> vertical = waiting.Where(x => x.Kind is OperationKind.VerticalAttempt or OperationKind.VerticalStatus).ToList();
        if (vertical.Count == 0)
        {
            return heat;
        }

        List<VerticalAthleteInfo> athletes = heat.Athletes.ToList();
        // The bar height follows the last queued attempt in list order. With no queued attempt, it
        // stays at the snapshot value.
        int? barHeight = heat.BarHeightCentimetres;

        foreach (QueuedOperation op in vertical)
        {
            int index = athletes.FindIndex(a => a.HeatAthleteId == op.HeatAthleteId);
            if (index < 0)
            {
                continue;
            }

            VerticalAthleteInfo athlete = athletes[index];

            if (op.Kind == OperationKind.VerticalAttempt && op.HeightCentimetres is { } height && op.VerticalOutcome is { } outcome)
            {
                // The attempt number counts the attempts already at that height, including ones
                // appended earlier in this loop. For example, with two attempts at 200 recorded,
                // the next attempt at 200 becomes attempt 3. Vertical attempts are always
                // appended, never replaced.
                int attemptNumber = athlete.Attempts.Count(x => x.HeightCentimetres == height) + 1;
                athletes[index] = athlete with
                {
                    Attempts = athlete.Attempts.Append(new VerticalAttemptInfo(height, attemptNumber, outcome)).ToList(),
                };
                barHeight = height;
            }
            else if (op.Kind == OperationKind.VerticalStatus && op.Status is { } status)
            {
                athletes[index] = athlete with { ParticipationStatus = status, StatusReason = status == ParticipationStatus.Active ? null : op.Reason };
            }
        }

        // Run the athletes through the domain ranking service to rebuild ranks and eliminations from
        // the applied attempts.
        var ranking = new EvnoVik.Domain.Results.Vertical.VerticalRankingService();
        Dictionary<Guid, EvnoVik.Domain.Results.Vertical.VerticalRankingResult> ranks = ranking.Rank(
            athletes.Select(a => new EvnoVik.Domain.Results.Vertical.VerticalRankingInput(
                    a.HeatAthleteId,
                    VertAttempts(a),
                    Map<EvnoVik.Domain.Athletes.ParticipationStatus>(a.ParticipationStatus),
                    a.OutOfCompetition))
                .ToList())
            .ToDictionary(x => x.HeatAthleteId);

        // Elimination comes from the domain service, using the same converted attempts that fed
        // the ranking. The best height is the highest cleared height, or null when nothing was
        // cleared.
        athletes = athletes.Select(a => a with
        {
            IsEliminated = ranking.IsEliminated(VertAttempts(a)),
            Rank = ranks.GetValueOrDefault(a.HeatAthleteId)?.Rank,
            BestHeightCentimetres = a.Attempts
                .Where(x => x.Outcome == VerticalAttemptOutcome.Cleared)
                .Select(x => (int?)x.HeightCentimetres)
                .Max(),
        })
            .ToList();

        return heat with
        {
            Athletes = athletes,
            BarHeightCentimetres = barHeight,
        };
    }

    public static TrackHeatInfo Track(TrackHeatInfo heat, IReadOnlyList<QueuedOperation> waiting)
    {
        if (waiting.Count == 0)
        {
            return heat;
        }

        List<TrackHeatAthleteInfo> athletes = heat.Athletes.ToList();

        foreach (QueuedOperation op in waiting)
        {
            int index = athletes.FindIndex(a => a.HeatAthleteId == op.HeatAthleteId);
            if (index < 0)
            {
                continue;
            }

            // Other kinds, or operations missing their time or status, leave the athlete as is. A
            // result copies FinishOrder and Wind from the operation even when they are null.
            athletes[index] = op.Kind switch
            {
                OperationKind.TrackResult when op.Milliseconds is { } milliseconds => athletes[index] with { DisplayTimeMilliseconds = milliseconds, FinishOrder = op.FinishOrder, Wind = op.Wind },
                OperationKind.TrackStatus when op.Status is { } status => athletes[index] with { ParticipationStatus = status, StatusReason = status == ParticipationStatus.Active ? null : op.Reason },
                _ => athletes[index],
            };
        }

        // Timed athletes still competing take places in time order, equal times sharing a place;
        // anybody without a time, or out of the race, gets no place.
        List<TrackHeatAthleteInfo> timed = athletes.Where(a => a.DisplayTimeMilliseconds != null && a.ParticipationStatus == ParticipationStatus.Active).OrderBy(a => a.DisplayTimeMilliseconds).ToList();
        // The place is the index of the first timed athlete with the same time plus one. For
        // example, times of 10100, 10100 and 10500 give places 1, 1 and 3. Contains relies on
        // record equality against the copies built just above.
        athletes = athletes.Select(a => a with { Rank = timed.Contains(a) ? timed.FindIndex(x => x.DisplayTimeMilliseconds == a.DisplayTimeMilliseconds) + 1 : null })
            .ToList();

        return heat with { Athletes = athletes };
    }

    /// <summary>
    /// Converts one athlete's wire attempts to domain records. The ranking input and the
    /// elimination check both call it, so they always work from the same data.
    /// </summary>
    internal static List<EvnoVik.Domain.Results.Vertical.VerticalAttemptRecord> VertAttempts(VerticalAthleteInfo a) =>
        a.Attempts
            .Select(x => new EvnoVik.Domain.Results.Vertical.VerticalAttemptRecord(x.HeightCentimetres, x.AttemptNumber, Map<DomainAttemptOutcome>(x.Outcome)))
            .ToList();
}
