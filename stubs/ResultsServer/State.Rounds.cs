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
}
