using EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Desktop.Core.CallRoom;

/// <summary>
/// What the call-room client needs: log in, find a competition, pick the call to display and
/// run it. Server state is the only truth — every method re-reads or applies, nothing
/// is cached between calls, so a crash of the panel costs the officials nothing.
/// </summary>
public interface ICallRoomSource
{
    /// <summary>
    /// The call-room flow starts with signing in. This source caches nothing between calls, so the
    /// caller keeps the returned session.
    /// </summary>
    Task<UserSession> LoginAsync(string userName, string password, CancellationToken ct = default);

    /// <summary>
    /// This list is re-read on every call, so a competition added on the server shows up on the
    /// next call. HeatsAsync takes the id of one of these competitions.
    /// </summary>
    Task<IReadOnlyList<CompetitionInfo>> CompetitionsAsync(CancellationToken ct = default);

    /// <summary>
    /// The calls the panel can show for the competition, ready-to-call heats first — the call
    /// desk seeds its display from this and then browses the rest.
    /// </summary>
    Task<IReadOnlyList<CallRoomHeatInfo>> HeatsAsync(Guid competitionId, CancellationToken ct = default);

    /// <summary>
    /// The newest TV call of the heat; a heat that has not been called yet comes back empty
    /// (<see cref="CallRoomInfo.Athletes"/> is <c>null</c>) rather than as an error.
    /// </summary>
    Task<CallRoomInfo> GetAsync(Guid heatId, CancellationToken ct = default);

    /// <summary>Puts the pre-start list (or the jumping-order card) on the display.</summary>
    Task<CallRoomInfo> OpenAsync(Guid heatId, CancellationToken ct = default);

    /// <summary>Checks or unchecks an athlete who is at the call room.</summary>
    Task ToggleAsync(Guid heatAthleteId, CancellationToken ct = default);

    /// <summary>Moves the checked athletes to start settings, shows DNS to the rest; returns that count.</summary>
    Task<int> CloseAsync(Guid heatId, CancellationToken ct = default);

    /// <summary>Returns the heat to its call room on a mistaken close.</summary>
    Task ReopenAsync(Guid heatId, CancellationToken ct = default);
}
