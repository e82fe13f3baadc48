/*
 * Ranks a vertical-jump flight. Evaluate reduces each eligible athlete's attempts to a best
 * cleared height and two failure counts. Compare orders those evaluations, and Rank turns the
 * order into shared ranks, then appends every other athlete unranked. IsEliminated stands apart
 * from this path: it reads one athlete's attempts for three failures in a row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvnoVik.Domain.Results.Vertical
{
    public sealed class VerticalRankingService
    {
        public IReadOnlyList<VerticalRankingResult> Rank(
            IReadOnlyList<VerticalRankingInput> athletes)
        {
            // Only athletes who are Active or Retired and not out of competition are evaluated.
            // Those with no clearance are dropped here, so every Evaluation that reaches Compare
            // has a BestHeight.
            var evaluated = athletes
                .Where(x => CanBeRanked(x.ParticipationStatus) && x.OutOfCompetition == false)
                .Select(Evaluate)
                .Where(x => x.BestHeight is not null)
                .ToList();

            // List.Sort is not stable, so athletes who compare equal may come out in either order;
            // they get the same rank either way.
            evaluated.Sort(Compare);

            var results = new List<VerticalRankingResult>();

            for (var i = 0; i < evaluated.Count; i++)
            {
                var current = evaluated[i];
                var tiedWithPrevious = i > 0 && Compare(evaluated[i], evaluated[i - 1]) == 0;
                // Tied athletes share the rank of the first of them, and the next athlete takes
                // its position: heights 190, 185, 185, 180 with equal failures give ranks 1, 2, 2,
                // 4. results[i - 1] matches evaluated[i - 1] because exactly one result is added
                // per evaluation, in the same order.
                var rank = tiedWithPrevious ? results[i - 1].Rank!.Value : i + 1;

                results.Add(new VerticalRankingResult(
                    current.HeatAthleteId,
                    rank,
                    current.BestHeight,
                    current.FailuresAtBest,
                    current.TotalFailures));
            }

            // Anyone who cleared nothing, or is not ranked at all, is unranked.
            var rankedIds = evaluated.Select(x => x.HeatAthleteId).ToHashSet();

            // These athletes follow the ranked ones, in input order, with no height and zero
            // failures, even if they cleared bars while out of competition.
            foreach (var input in athletes.Where(x => !rankedIds.Contains(x.HeatAthleteId)))
            {
                results.Add(new VerticalRankingResult(input.HeatAthleteId, Rank: null, null, 0, 0));
            }

            return results;
        }

        private static bool CanBeRanked(EvnoVik.Domain.Athletes.ParticipationStatus status) =>
            status == EvnoVik.Domain.Athletes.ParticipationStatus.Active
            || status == EvnoVik.Domain.Athletes.ParticipationStatus.Retired;

        /// <summary>
        /// An athlete is eliminated once they have failed three attempts in a row,
        /// taken in order of height and then attempt number. A clearance resets the
        /// count; passes neither add to it nor reset it.
        /// </summary>
        public bool IsEliminated(IReadOnlyList<VerticalAttemptRecord> attempts)
        {
            var consecutive = 0;

            // Attempts are sorted here, so callers may pass them in any order; an empty list gives
            // false.
            foreach (var attempt in attempts
                         .OrderBy(x => x.HeightCentimetres)
                         .ThenBy(x => x.AttemptNumber))
            {
                switch (attempt.Outcome)
                {
                    case VerticalAttemptOutcome.Cleared:
                        consecutive = 0;
                        break;
                    case VerticalAttemptOutcome.Failed:
                        consecutive++;
                        if (consecutive >= 3)
                        {
                            return true;
                        }
                        break;
                    default:
                        break;
                }
            }

            return false;
        }

        private static Evaluation Evaluate(VerticalRankingInput input)
        {
            // Example: 180 o, 185 x o, 190 x x x gives best 185, with one failure at the best
            // height and one in total, because failures above the best height are not counted.
            var best = input.Attempts
                .Where(x => x.Outcome == VerticalAttemptOutcome.Cleared)
                .Max(x => (int?)x.HeightCentimetres);

            if (best is null)
            {
                return new Evaluation(input.HeatAthleteId, null, 0, 0);
            }

            var failuresUpToBest = input.Attempts
                .Where(x => x.Outcome == VerticalAttemptOutcome.Failed
                            && x.HeightCentimetres <= best)
                .ToList();

            return new Evaluation(
                input.HeatAthleteId,
                best,
                failuresUpToBest.Count(x => x.HeightCentimetres == best),
                failuresUpToBest.Count);
        }

        private static int Compare(Evaluation a, Evaluation b)
        {
            int byHeight = b.BestHeight!.Value.CompareTo(a.BestHeight!.Value);
            if (byHeight != 0)
            {
                return byHeight; // a higher height ranks first
            }

            int byFailuresAtBest = a.FailuresAtBest.CompareTo(b.FailuresAtBest);
            if (byFailuresAtBest != 0)
            {
                return byFailuresAtBest;
            }

            return a.TotalFailures.CompareTo(b.TotalFailures);
        }

        private sealed record Evaluation(
            Guid HeatAthleteId,
            int? BestHeight,
            int FailuresAtBest,
            int TotalFailures);
    }
}
