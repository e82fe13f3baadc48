using EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// The results view's open server connection - its API client and its realtime client.
/// </summary>
/// <param name="Api">That which answers for the server.</param>
/// <param name="Realtime">The client for the server's live updates.</param>
public sealed record ServerConnection(IEvnoVikApi Api, IRealtimeClient Realtime);
