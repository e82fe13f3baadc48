namespace EvnoVik.Desktop.Core.Api;

/// <summary>Realtime connection to the competition hub.</summary>
public interface IRealtimeClient : IAsyncDisposable
{
    /// <summary>Server message received from the hub.</summary>
    event Action<RealtimeMessage>? MessageReceived;

    /// <summary>Connection has been re-established; the state should be re-read from the REST API.</summary>
    event Action? Resynchronized;

    /// <summary>Connects if needed and joins the competition group, leaving the previous one.</summary>
    Task JoinAsync(Guid competitionId, CancellationToken ct = default);

    /// <summary>Leaves the joined competition group.</summary>
    Task LeaveAsync(CancellationToken ct = default);
}
