// Stand-in for the results server (not part of this product): seed results of track heats, and the heats of a round.
using EvnoVik.Desktop.Core.Results;
using EvnoVik.Domain.Common;
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results.Track;

namespace EvnoVik.Stubs;

public sealed partial class State
{
    /// <summary>A round's heats in their order.</summary>
    public List<Heat> HeatsOf(Round round) => [.. Heats.Values.Where(h => h.RoundId == round.Id).OrderBy(h => h.Number)];

    /// <summary>A round is finished once it has heats and all of them are closed.</summary>
    public bool Finished(Round round) => HeatsOf(round) is { Count: > 0 } heats && heats.All(h => h.Status == HeatStatus.Closed);

    /// <summary>A seed row's time ("50.12"), stored as a result; the heat is ranked again.</summary>
    private void SeedResult(HeatAthlete row, string text)
    {
        var milliseconds = TrackTime.TryParseMilliseconds(text) ?? throw new DomainException($"Not a time: {text}.");
        TrackResults[row.Id] = new TrackResult(Guid.NewGuid(), row.Id, milliseconds, null, null, null, ResultSource.Manual);
        var rows = HeatAthletes.Values.Where(x => x.HeatId == row.HeatId).ToList();
        new TrackResultService().ApplyHeatRanking(rows, [.. rows.Where(x => TrackResults.ContainsKey(x.Id)).Select(x => TrackResults[x.Id])]);
    }
}
