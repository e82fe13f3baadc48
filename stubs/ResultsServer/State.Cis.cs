// Stand-in for the results server (not part of this product): the results a seed heat starts with.
using EvnoVik.Desktop.Core.Results;
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results.Field;
using EvnoVik.Domain.Results.Track;
using EvnoVik.Domain.Results.Vertical;

namespace EvnoVik.Stubs;

public sealed partial class State
{
    /// <summary>
    /// A seed row's result: a track time ("7.45"); field attempts ("12.10 X -"); vertical marks per
    /// height in centimetres ("300:o 320:xo"). Attempts are kept in the order they were made: the
    /// field by attempt number, the vertical by height, then attempt number.
    /// </summary>
    private void AddSeedResult(DisciplineType discipline, HeatAthlete row, string result)
    {
        var parts = result.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (discipline is DisciplineType.Track or DisciplineType.Relay)
        {
            TrackResults[row.Id] = new TrackResult(Guid.NewGuid(), row.Id, TrackTime.TryParseMilliseconds(result)!.Value, null, null, null, ResultSource.Manual);
            // The heat is ranked again with each time.
            var rows = HeatAthletes.Values.Where(x => x.HeatId == row.HeatId).ToList();
            new TrackResultService().ApplyHeatRanking(rows, [.. rows.Where(x => TrackResults.ContainsKey(x.Id)).Select(x => TrackResults[x.Id])]);
        }
        else if (discipline == DisciplineType.VerticalJump)
        {
            foreach (var (height, marks) in parts.Select(p => p.Split(':')).Select(p => (int.Parse(p[0]), p[1])))
                VerticalAttempts.AddRange(marks.Select((m, i) => new VerticalAttempt(Guid.NewGuid(), row.Id, height, i + 1,
                    m == 'o' ? VerticalAttemptOutcome.Cleared : m == 'x' ? VerticalAttemptOutcome.Failed : VerticalAttemptOutcome.Passed)));
            var made = VerticalAttempts.OrderBy(a => a.HeightCentimetres).ThenBy(a => a.AttemptNumber).ToList();
            VerticalAttempts.Clear();
            VerticalAttempts.AddRange(made);
        }
        else
        {
            FieldAttempts.AddRange(parts.Select((p, i) => p switch
            {
                "X" => new FieldAttempt(Guid.NewGuid(), row.Id, i + 1, FieldAttemptOutcome.Foul),
                "-" => new FieldAttempt(Guid.NewGuid(), row.Id, i + 1, FieldAttemptOutcome.Pass),
                _ => new FieldAttempt(Guid.NewGuid(), row.Id, i + 1, FieldAttemptOutcome.Valid, Measure.TryParseCentimetres(p)),
            }));
            var made = FieldAttempts.OrderBy(a => a.AttemptNumber).ToList();
            FieldAttempts.Clear();
            FieldAttempts.AddRange(made);
        }
    }
}
