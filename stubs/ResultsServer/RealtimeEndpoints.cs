// Stand-in for the results server (not part of this product): the realtime hub; State.Changed sends to its groups.
using Microsoft.AspNetCore.SignalR;

namespace EvnoVik.Stubs;

/// <summary>One group per competition, named by its id.</summary>
public sealed class CompetitionHub : Hub
{
    public Task JoinCompetition(Guid competitionId) => Groups.AddToGroupAsync(Context.ConnectionId, competitionId.ToString());

    public Task LeaveCompetition(Guid competitionId) => Groups.RemoveFromGroupAsync(Context.ConnectionId, competitionId.ToString());
}

public static class RealtimeEndpoints
{
    public static void MapRealtime(this WebApplication app) => app.MapHub<CompetitionHub>("hubs/competition");
}
