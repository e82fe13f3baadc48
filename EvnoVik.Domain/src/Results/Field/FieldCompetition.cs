/*
 * Records describing a field event's attempt and regroup rules, each athlete's attempts and
 * status, and a round plan whose next athlete is the first pending one, or null when none remain.
 */
using EvnoVik.Domain.Athletes;

namespace EvnoVik.Domain.Results.Field;

public sealed record FieldCompetitionRules(
    int TotalAttempts = 6,     int? RegroupAfter = 3,     int FinalistCount = 8, bool RegroupBeforeLast = false)
{
    public static FieldCompetitionRules Default { get; } = new();
    /// <summary>
    /// Falls back to TotalAttempts - 1 with a before-last regroup, else TotalAttempts; defaults
    /// give 3.
    /// </summary>
    public int PreliminaryAttempts => RegroupAfter ?? (RegroupBeforeLast ? TotalAttempts - 1 : TotalAttempts);
    public IReadOnlyList<(int Round, bool Eliminates)> RegroupPoints
    {
        get
        {
            var points = new List<(int Round, bool Eliminates)>();
            // An eliminating regroup counts only strictly between round 1 and the final attempt.
            if (RegroupAfter is { } a && a >= 1 && a < TotalAttempts) points.Add((a, true));
            var beforeLast = TotalAttempts - 1;
            // Not added when its round already eliminates: TotalAttempts 4 with RegroupAfter 3
            // yields only (3, true).
            if (RegroupBeforeLast && beforeLast >= 1 && points.All(p => p.Round != beforeLast)) points.Add((beforeLast, false));
            return points.OrderBy(p => p.Round).ToList();
        }
    }
}
public sealed record FieldAttemptRecord(int AttemptNumber, FieldAttemptOutcome Outcome, int? DistanceCentimetres);
public sealed record FieldAthleteState(Guid HeatAthleteId, int StartingPosition, ParticipationStatus ParticipationStatus, IReadOnlyList<FieldAttemptRecord> Attempts, bool UnderProtest = false);
public sealed record FieldRoundPlan(FieldPhase Phase, int? CurrentRound, IReadOnlyList<Guid> Order, IReadOnlyList<Guid> Pending, IReadOnlyList<Guid> Advancing, IReadOnlyList<Guid> NotAdvanced, bool RegroupApplied)
{ public Guid? NextUp => Pending.Count > 0 ? Pending[0] : null; }
