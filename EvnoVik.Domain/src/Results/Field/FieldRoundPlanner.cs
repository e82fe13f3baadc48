/*
 * Works out which field-event round is in progress and who still owes an attempt, replaying the
 * whole competition from recorded attempts on every call. Regroup points rank athletes, may cut
 * the field to finalists, and reverse the order so the leader throws last.
 */
using EvnoVik.Domain.Athletes;

namespace EvnoVik.Domain.Results.Field;
public sealed class FieldRoundPlanner
{
  private readonly FieldRankingService _ranking = new();
  public FieldRoundPlan Plan(IReadOnlyList<FieldAthleteState> athletes, FieldCompetitionRules rules)
  {
    var current = athletes.Where(x => x.ParticipationStatus == ParticipationStatus.Active).OrderBy(x => x.StartingPosition).ToList();
    var ordered = current;
    var eliminated = new List<Guid>(); bool regroupApplied = false;
    // Rounds up to the first regroup point count as preliminary and later ones as final; with no
    // points, every round stays preliminary.
    var firstEliminationRound = rules.RegroupPoints.Count > 0 ? rules.RegroupPoints[0].Round : int.MaxValue;
    for(int round=1; round<=rules.TotalAttempts; round++)
    {
      // A point set at round N takes effect when round N+1 starts.
      var point = rules.RegroupPoints.FirstOrDefault(p=>p.Round==round-1 && round>1);
      if(point.Round>0)
      {
        // Only valid attempts made up to the regroup round count towards the ranking.
        var ranks = _ranking.Rank(current.Select(x=>new FieldRankingInput(x.HeatAthleteId, x.Attempts.Where(a=>a.AttemptNumber<=point.Round && a.Outcome==FieldAttemptOutcome.Valid).Select(a=>a.DistanceCentimetres!.Value).ToList(), ParticipationStatus.Active, false)).ToList()).ToDictionary(x=>x.HeatAthleteId,x=>x.Rank);
        if(point.Eliminates && current.Count>rules.FinalistCount)
        {
          // Athletes under protest survive the cut, but an unranked athlete never does; with
          // FinalistCount 8 and 12 athletes, ranks 9 to 12 are dropped.
          var keep = current.Where(x=>x.UnderProtest || (ranks[x.HeatAthleteId]<=rules.FinalistCount)).ToList();
          eliminated.AddRange(current.Except(keep).Select(x=>x.HeatAthleteId));
          current = keep;
        }
        // The worst rank throws first and unranked athletes go before everyone; ties fall back to
        // starting position.
        ordered = current.OrderByDescending(x=>ranks[x.HeatAthleteId] ?? int.MaxValue).ThenBy(x=>x.StartingPosition).ToList(); regroupApplied=true;
      }
      // In every round, protest athletes move to the front in starting order, while the rest keep
      // their order because OrderBy is stable.
      ordered = ordered.OrderBy(x => !x.UnderProtest ? 1 : 0).ThenBy(x=>x.UnderProtest ? x.StartingPosition : 0).ToList();
      var remaining = ordered.Where(x=>!HasAttempt(x,round)).ToList();
      if(remaining.Count>0) return new FieldRoundPlan(round<=firstEliminationRound?FieldPhase.Preliminary:FieldPhase.Final, round, Ids(ordered), Ids(remaining), Ids(ordered), eliminated, regroupApplied);
    }
    return new FieldRoundPlan(FieldPhase.Completed,null,Ids(ordered),Array.Empty<Guid>(),Ids(ordered),eliminated,regroupApplied);
  }
  private static bool HasAttempt(FieldAthleteState athlete,int round)=>athlete.Attempts.Any(x=>x.AttemptNumber==round);
  private static List<Guid> Ids(IEnumerable<FieldAthleteState> athletes)=>athletes.Select(x=>x.HeatAthleteId).ToList();
}
