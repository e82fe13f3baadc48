// Stand-in for the results server (not part of this product): what the track heats keep beside the shared stores.
using EvnoVik.Domain.Events;
using EvnoVik.Domain.Results.Track;

namespace EvnoVik.Stubs;

public sealed partial class State
{
    /// <summary>The runners of the relay teams, one per leg, by heat athlete.</summary>
    public List<HeatTeamMember> TeamMembers { get; } = [];

    /// <summary>The photo-finish picture of each heat, by heat.</summary>
    public Dictionary<Guid, HeatPhotoFinish> PhotoFinishes { get; } = [];

    /// <summary>The rows of a heat, in lane order (starting order where there are no lanes).</summary>
    public List<HeatAthlete> RowsOf(Heat heat) =>
        HeatAthletes.Values.Where(x => x.HeatId == heat.Id).OrderBy(x => x.Lane ?? int.MaxValue).ThenBy(x => x.StartingPosition).ToList();

    /// <summary>A row of the heat; a row of another heat is unknown here.</summary>
    public HeatAthlete RowOf(Heat heat, Guid heatAthleteId) =>
        HeatAthletes.TryGetValue(heatAthleteId, out var row) && row.HeatId == heat.Id ? row : throw new KeyNotFoundException("The athlete is not in this heat.");

    /// <summary>One write to a heat under the gate, told to the hub after it.</summary>
    public IResult Write(Guid heatId, string type, Action<Heat> write)
    {
        lock (Gate)
        {
            var heat = Heats[heatId];
            write(heat);
            Changed(type, heat);
        }

        return Results.NoContent();
    }

    /// <summary>The heat's times rounded as the heat shows them.</summary>
    public TimePrecision PrecisionOf(Heat heat)
    {
        var definition = Definitions[EventOf(heat).EventDefinitionId];
        return TrackTimeRounding.PrecisionFor(heat.HandTimed, definition.DistanceMetres, definition.OutsideStadium);
    }

    /// <summary>Ranks the heat again from its times; without any time every rank is cleared.</summary>
    public void Rerank(Heat heat)
    {
        var rows = RowsOf(heat);
        var results = rows.Where(x => TrackResults.ContainsKey(x.Id)).Select(x => TrackResults[x.Id]).ToList();
        if (results.Count > 0) new TrackResultService().ApplyHeatRanking(rows, results);
        else rows.ForEach(x => x.ClearRank());
    }
}
