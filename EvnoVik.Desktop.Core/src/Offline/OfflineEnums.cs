using System.Text.Json;
using System.Text.Json.Serialization;
using EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Desktop.Core.Offline;

/// <summary>What is being submitted — the operation kind travels with the entry so the outbox view can group by it.</summary>
public enum OperationKind
{
    /// <summary>
    /// Each kind matches one IEvnoVikApi method that takes an operationId. For example,
    /// FieldStatus goes with SetFieldParticipationStatusAsync, and JumpOffAttempt goes with
    /// SubmitJumpOffAttemptAsync.
    /// </summary>
    TrackResult,
    TrackStatus,
    FieldAttempt,
    FieldStatus,
    VerticalAttempt,
    VerticalStatus,
    JumpOffAttempt,
}

/// <summary>Where a queued entry stands. <c>Pending</c> covers its first delivery and any later retry.</summary>
public enum OperationState
{
    /// <summary>
    /// There is no state for a delivered entry. Pending alone covers the first send and every
    /// retry.
    /// </summary>
    Pending,
    Rejected,
}

/// <summary>
/// Outcome of one <see cref="OfflineQueue.FlushAsync"/> pass.
/// </summary>
public enum FlushResult
{
    /// <summary>Empty, or every due entry has been delivered or rejected.</summary>
    Completed,

    /// <summary>
    /// The server could not be reached. A failed attempt counts as undelivered and stays due —
    /// the heartbeat retries it, neither deleting it nor leaking the error.
    /// </summary>
    Offline,

    /// <summary>401 from the server — the session has expired; the entry stays until the operator signs in again.</summary>
    SignInRequired,

    /// <summary>Another pass is already delivering — the heartbeat simply waits for the next tick.</summary>
    Busy,
}
