using System.Text.Json;
using EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Desktop.Core.Offline;

/// <summary>
/// Holds operations that could not reach the server, and the last views seen, so a laptop
/// keeps working while offline.
/// </summary>
public sealed class OfflineQueue
{
    /// <summary>
    /// Every mutation writes the whole list through this store, and always while holding _gate.
    /// </summary>
    private readonly IOperationStore _store;
    /// <summary>
    /// Guards _items and the Save that follows each change, so the saved file always matches the
    /// list as it stood.
    /// </summary>
    private readonly object _gate = new();
    private List<QueuedOperation> _items;
    /// <summary>
    /// Allows one flush at a time. A second caller gets Busy instead of waiting.
    /// </summary>
    private readonly SemaphoreSlim _flushing = new(1, 1);

    /// Remembered rosters and roundups are stored as JSON alongside the operation queue, so
    /// reopening the window works with no network at all.
    private static readonly JsonSerializerOptions SnapshotJson = new(JsonSerializerDefaults.Web)
    {
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
    };

    public OfflineQueue(IOperationStore store)
    {
        _store = store;
        // Read once at construction. If the file was unreadable, this is where the store sets
        // Warning.
        _items = store.Load().ToList();
    }

    /// Raised when an operation is added to the queue, with whether the enqueue happened because
    /// of a connection failure (true) or an intentional local action that still must be
    /// persisted (false).
    public event Action<bool>? Enqueued;
    public event Action? Changed;

    /// Maps a heat athlete id back to who they are, for labelling. Optional — without it,
    /// the queue still works, it just can't say which athlete a failure was about.
    public Func<Guid, string?>? AthleteName { get; set; }

    /// The reason the stored queue could not be read, for the shell to show. Null when it loaded.
    public string? Warning => _store.Warning;

    /// Remembers the last roster or roundup seen, so the same window can reopen with no
    /// network at all.
    public void Remember<T>(string key, T value)
        => _store.SaveSnapshot(key, JsonSerializer.Serialize(value, SnapshotJson));

    public T? Recall<T>(string key) where T : class
    {
        try
        {
            var json = _store.LoadSnapshot(key);
            return json is null ? null : JsonSerializer.Deserialize<T>(json, SnapshotJson);
        }
        catch (JsonException)
        {
            // A snapshot that no longer deserializes counts as no snapshot, so the caller treats
            // it like a first visit.
            return null;
        }
    }

    /// Operations queued but not yet accepted, for one heat — shown against the roster, so
    /// a judge can see which rows are still waiting on the network.
    public IReadOnlyList<QueuedOperation> PendingFor(Guid heatId)
        => Pending.Where(x => x.HeatId == heatId).ToList();

    /// Whether anything for this heat is still waiting.
    public bool HasPendingFor(Guid heatId) => PendingFor(heatId).Count > 0;

    public IReadOnlyList<QueuedOperation> Pending => Snapshot(OperationState.Pending);
    public IReadOnlyList<QueuedOperation> Rejected => Snapshot(OperationState.Rejected);

    /// <summary>
    /// Copies every pending item just to count them.
    /// </summary>
    public bool HasPending => Pending.Count > 0;

    /// Names the athlete when it can, rather than showing only what was done — the form a human
    /// can actually act on when something in the queue has been rejected.
    public string Describe(string what, Guid heatAthleteId)
    {
        var name = AthleteName?.Invoke(heatAthleteId);
        // With no lookup or a blank name, "what" comes back unchanged; otherwise "Result" becomes
        // "Result for <name>".
        return string.IsNullOrWhiteSpace(name) ? what : $"{what} for {name}";
    }

    /// Adds an operation and saves the queue straight away, so it survives until it can be sent.
    public void Enqueue(QueuedOperation operation, bool connectionFailed = false)
    {
        lock (_gate)
        {
            _items.Add(operation);
            _store.Save(_items);
        }
        // Events fire after the lock is released, so handlers never run while _gate is held.
        Changed?.Invoke();
        Enqueued?.Invoke(connectionFailed);
    }

    public void Discard(Guid id)
    {
        lock (_gate)
        {
            // Only rejected items can be discarded. A pending id matches nothing, but the queue is
            // still saved and Changed still fires.
            _items.RemoveAll(x => x.Id == id && x.State == OperationState.Rejected);
            _store.Save(_items);
        }
        Changed?.Invoke();
    }

    /// <summary>
    /// Sends queued operations in order. Stops at the first one that cannot be reached, because
    /// everything after it almost certainly depends on it.
    /// </summary>
    public async Task<FlushResult> FlushAsync(IEvnoVikApi api, CancellationToken ct = default)
    {
        // A zero timeout makes this a try-acquire. Two flushes must never replay the same head
        // item at once.
        if (!await _flushing.WaitAsync(0, ct))
        {
            return FlushResult.Busy;
        }

        try
        {
            while (true)
            {
                // Re-read on every pass. Items enqueued during a flush are sent in this same run,
                // and Enqueue appends, so the head is always the oldest pending item.
                var next = Pending.FirstOrDefault();
                if (next is null)
                {
                    break;
                }

                try
                {
                    await ReplayAsync(api, next, ct);
                    // Removed only after the server accepts it. A crash between the two replays
                    // the item with the same Id.
                    Remove(next.Id);
                }
                catch (Exception ex) when (IsSessionExpired(ex))
                {
                    // Must be caught before the general catch below. Otherwise a 401 would
                    // permanently reject an item that could succeed after signing in.
                    return FlushResult.SignInRequired;
                }
                catch (Exception ex) when (IsTransient(ex))
                {
                    // Returns with the item still pending, so the next flush starts from it again.
                    return FlushResult.Offline;
                }
                catch (Exception ex)
                {
                    // A refused item leaves Pending and the loop moves on, so one bad row doesn't
                    // block the rest.
                    Reject(next.Id, ex.Message);
                }
            }

            return FlushResult.Completed;
        }
        finally
        {
            _flushing.Release();
        }
    }

    /// True when the operation failed for a reason worth retrying — the server couldn't be reached, or
    /// it wasn't ready. False when the server understood the request and refused it, in which case
    /// retrying the identical request can never succeed and the row must be rejected instead.
    public static bool IsTransient(Exception ex) => ex switch
    {
        HttpRequestException { StatusCode: null } => true,
        TaskCanceledException => true,
        IOException => true,
        ApiException { StatusCode: >= 500 or 408 or 429 } => true,
        _ => false
    };

    /// True when the queue can only stop because this machine is signed out or the session expired.
    ///
    /// Distinct from <see cref="IsTransient"/> on purpose: a 401 means the token these requests were
    /// sent with is dead, so retrying cannot succeed until someone signs in again.
    public static bool IsSessionExpired(Exception ex) => ex is ApiException { StatusCode: 401 };

    /// Applies one queued operation for real, stamped with its own operation id so the server can
    /// recognise a replay.
    private static Task ReplayAsync(IEvnoVikApi api, QueuedOperation op, CancellationToken ct) => op.Kind switch
    {
        OperationKind.TrackResult => api.SubmitTrackResultAsync(op.HeatId, op.HeatAthleteId, op.Milliseconds!.Value, op.FinishOrder, op.Wind, op.Id, ct, op.Source),
        OperationKind.TrackStatus => api.SetParticipationStatusAsync(op.HeatId, op.HeatAthleteId, op.Status!.Value, op.Reason, op.Id, ct),
        OperationKind.FieldAttempt => api.SubmitFieldAttemptAsync(op.HeatId, op.HeatAthleteId, op.AttemptNumber!.Value, op.FieldOutcome!.Value, op.DistanceCentimetres, op.Wind, op.Id, ct),
        OperationKind.FieldStatus => api.SetFieldParticipationStatusAsync(op.HeatId, op.HeatAthleteId, op.Status!.Value, op.Reason, op.Id, ct),
        // One height's judgement for one athlete, stamped with its own operation id so a replay
        // after an interrupted flush is recognised rather than judging the same height twice.
        OperationKind.VerticalAttempt => api.SubmitVerticalAttemptAsync(op.HeatId, op.HeatAthleteId, op.HeightCentimetres!.Value, op.VerticalOutcome!.Value, op.Id, ct),
        OperationKind.VerticalStatus => api.SetVerticalParticipationStatusAsync(op.HeatId, op.HeatAthleteId, op.Status!.Value, op.Reason, op.Id, ct),
        OperationKind.JumpOffAttempt => api.SubmitJumpOffAttemptAsync(op.HeatId, op.HeatAthleteId, op.VerticalOutcome!.Value, op.Id, ct),
        _ => throw new InvalidOperationException($"Unknown queued operation {op.Kind}.")
    };

    private List<QueuedOperation> Snapshot(OperationState state)
    {
        // Returns a copy made under the lock, so callers can enumerate while the queue changes.
        lock (_gate) return _items.Where(x => x.State == state).ToList();
    }

    private void Remove(Guid id)
    {
        lock (_gate)
        {
            _items.RemoveAll(x => x.Id == id);
            _store.Save(_items);
        }
        Changed?.Invoke();
    }

    private void Reject(Guid id, string error)
    {
        lock (_gate)
        {
            var index = _items.FindIndex(x => x.Id == id);
            if (index >= 0)
            {
                // The record is replaced rather than mutated, and the error text is the exception
                // message.
                _items[index] = _items[index] with { State = OperationState.Rejected, Error = error };
            }
            _store.Save(_items);
        }
        Changed?.Invoke();
    }
}
