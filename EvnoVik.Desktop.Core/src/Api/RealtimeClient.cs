using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;

namespace EvnoVik.Desktop.Core.Api;

/// <summary>
/// SignalR connection of the desktop client (WebSocket updates, automatic reconnection). Joins the open competition group and raises a <see cref="Resynchronized"/> event
/// after a reconnect so the application can re-read the state on the REST API. Realtime remains a speed hint.
/// </summary>
public sealed class RealtimeClient : IRealtimeClient
{
    private readonly HubConnection _connection;
    private Guid? _competitionId;

    /// <summary>Server message received from the hub.</summary>
    public event Action<RealtimeMessage>? MessageReceived;

    /// <summary>Connection has been re-established; the state should be re-read from the REST API.</summary>
    public event Action? Resynchronized;

    /// <summary>Creates the client for the server at <paramref name="serverBaseAddress"/>.</summary>
    public RealtimeClient(Uri serverBaseAddress, Action<Microsoft.AspNetCore.Http.Connections.Client.HttpConnectionOptions>? configure = null)
    {
        // Heartbeat-style recovery depends on WithAutomaticReconnect. With the default retry
        // schedule, the connection closes for good once the retries run out, and then Reconnected
        // is never raised.
        _connection = new HubConnectionBuilder()
            .WithUrl(
                new Uri(serverBaseAddress, "hubs/competition"),
                options => configure?.Invoke(options))
            .WithAutomaticReconnect()
            .AddJsonProtocol(options =>
            {
                // Hub payloads use camelCase property names and enum names as text.
                // RealtimeMessage binds only if both settings stay in step with the server.
                options.PayloadSerializerOptions.PropertyNamingPolicy = System.Text.Json.JsonNamingPolicy.CamelCase;
                options.PayloadSerializerOptions.Converters.Add(new System.Text.Json.Serialization.JsonStringEnumConverter());
            })
            .Build();

        _connection.On<RealtimeMessage>("event", message => MessageReceived?.Invoke(message));

        // A reconnect gets a new connection, and SignalR does not keep group membership across it.
        // So the group is rejoined before Resynchronized fires, and the REST re-read only starts
        // once live messages flow again.
        _connection.Reconnected += async _ =>
        {
            if (_competitionId is { } competitionId)
            {
                await _connection.InvokeAsync("JoinCompetition", competitionId);
            }

            Resynchronized?.Invoke();
        };
    }

    /// <inheritdoc />
    public async Task JoinAsync(Guid competitionId, CancellationToken ct = default)
    {
        // StartAsync is only valid from Disconnected. A connection that is already connected or
        // reconnecting is left as it is.
        if (_connection.State == HubConnectionState.Disconnected)
        {
            await _connection.StartAsync(ct);
        }

        // Leaves the old group first so its messages stop arriving. Joining the same id again
        // sends no leave.
        if (_competitionId is { } previous && previous != competitionId)
        {
            await _connection.InvokeAsync("LeaveCompetition", previous, ct);
        }

        await _connection.InvokeAsync("JoinCompetition", competitionId, ct);
        // Stored only after the join succeeds. If the join throws, the previous id stays and
        // Reconnected rejoins that one.
        _competitionId = competitionId;
    }

    /// <inheritdoc />
    public async Task LeaveAsync(CancellationToken ct = default)
    {
        // Without a live connection there is nothing to invoke. The id is still cleared, so a
        // later reconnect joins no group.
        if (_competitionId is { } competitionId && _connection.State == HubConnectionState.Connected)
        {
            await _connection.InvokeAsync("LeaveCompetition", competitionId, ct);
        }

        _competitionId = null;
    }

    /// <inheritdoc />
    public ValueTask DisposeAsync() => _connection.DisposeAsync();
}
