using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Results.Vertical;

/// <summary>
/// Tie-break for vertical events (high jump / pole vault). Each round, every tied athlete attempts
/// the current bar until one clears the height all rivals miss (or all fail at one step, forcing the
/// bar back down). Bar movement is up one step after a round with at least one clearance and at
/// least one failure at the round's current bar height; down one step if nobody clears; if everyone
/// who attempted cleared together, up one step. Once a single winner remains, the eliminated
/// athletes are ranked in the reverse order they were eliminated (the athlete who survived longest
/// ranks second).
/// </summary>
public sealed class JumpOffPlanner
{
    /// <summary>
    /// Replays the recorded attempts from round 1 on every call. The result is either the first
    /// round still missing attempts or the finished ranking.
    /// </summary>
    public JumpOffPlan Plan(
        IReadOnlyList<Guid> participants,
        int startHeightCentimetres,
        int stepCentimetres,
        IReadOnlyList<JumpOffAttemptRecord> attempts)
    {
        if (participants.Count < 2) throw new ArgumentException("A jump-off needs at least two athletes.", nameof(participants));
        if (startHeightCentimetres <= 0) throw new ArgumentOutOfRangeException(nameof(startHeightCentimetres));
        if (stepCentimetres <= 0) throw new ArgumentOutOfRangeException(nameof(stepCentimetres));

        var remaining = participants.ToList();
        var eliminatedGroups = new List<List<Guid>>();
        var currentHeight = startHeightCentimetres;
        var round = 1;

        while (true)
        {
            // Only an athlete's first attempt in a round counts. Later duplicates and attempts by
            // athletes already eliminated are ignored.
            var thisRound = attempts
                .Where(x => x.Round == round && remaining.Contains(x.HeatAthleteId))
                .GroupBy(x => x.HeatAthleteId)
                .ToDictionary(g => g.Key, g => g.First().Cleared);

            var awaiting = remaining.Where(x => !thisRound.ContainsKey(x)).ToList();
            // Stops at the first round where any remaining athlete has no attempt, and reports
            // that round's bar height.
            if (awaiting.Count > 0)
            {
                return new JumpOffPlan(
                    IsDecided: false,
                    WinnerId: null,
                    CurrentRound: round,
                    NextHeightCentimetres: currentHeight,
                    Remaining: remaining,
                    Pending: awaiting,
                    Placements: Array.Empty<JumpOffPlacement>());
            }

            var cleared = remaining.Where(x => thisRound[x]).ToList();

            if (cleared.Count == 0)
            {
                // Example: start 4, step 2. After two rounds with no clearance the bar would reach
                // 0, so this throws.
                currentHeight -= stepCentimetres;
                if (currentHeight <= 0)
                    throw new DomainException("The jump-off bar cannot be lowered any further.");
            }
            else if (cleared.Count == remaining.Count)
            {
                // If every tied athlete clears at the same bar height, raise the bar.
                currentHeight += stepCentimetres;
            }
            else
            {
                eliminatedGroups.Add(remaining.Except(cleared).ToList());
                remaining = cleared;

                // The reported height is the one the winner cleared. The bar is raised only when
                // the jump-off continues.
                if (remaining.Count == 1)
                {
                    return new JumpOffPlan(
                        IsDecided: true,
                        WinnerId: remaining[0],
                        CurrentRound: round,
                        NextHeightCentimetres: currentHeight,
                        Remaining: remaining,
                        Pending: Array.Empty<Guid>(),
                        Placements: BuildPlacements(remaining[0], eliminatedGroups));
                }

                currentHeight += stepCentimetres;
            }

            round++;
        }
    }

    private static List<JumpOffPlacement> BuildPlacements(Guid winner, List<List<Guid>> eliminatedGroups)
    {
        var placements = new List<JumpOffPlacement> { new(winner, 1) };
        var place = 2;

        // The group eliminated last placed directly behind the winner.
        for (var i = eliminatedGroups.Count - 1; i >= 0; i--)
        {
            foreach (var id in eliminatedGroups[i])
                placements.Add(new JumpOffPlacement(id, place));

            // Athletes eliminated in the same round share a place, and the next group skips that
            // many places: winner 1, a pair at 2, next at 4.
            place += eliminatedGroups[i].Count;
        }

        return placements;
    }
}
