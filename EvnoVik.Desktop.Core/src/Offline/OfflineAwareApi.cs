/*
 * Wraps another API client so that result saves survive a lost connection and recent reads can be
 * shown offline. The five result submits and the three status setters build a QueuedOperation
 * through Make and hand it to Queueable. Queueable either sends it or puts it in the shared
 * OfflineQueue. Competition, event and heat reads go through Kept, which caches each answer in the
 * same queue and may overlay pending saves on heat views. The queue is the state every path
 * shares: its pending list decides whether a save is sent now and whether a heat read is overlaid.
 */
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Results;

namespace EvnoVik.Desktop.Core.Offline;

/// <summary>
/// The outbox as a <see cref="IEvnoVikApi"/>. Whatever it wraps keeps saving; this adds the
/// safety net: a save that fails on a transient error is queued, and reads are remembered so they
/// can be shown offline. Every other call passes straight through.
/// </summary>
public sealed class OfflineAwareApi(IEvnoVikApi inner, OfflineQueue queue,
        Func<string?> currentUserName, TimeProvider clock) : IEvnoVikApi
{
    /// <summary>
    /// The label reads "Time " followed by TrackTime.Format of the milliseconds. Make runs before
    /// Queueable, so the operation id and CreatedAt are fixed before any send. The id handed to
    /// inner is the queued operation's own id, so a direct send and a later queued send carry the
    /// same id.
    /// </summary>
    public Task SubmitTrackResultAsync(Guid heatId, Guid heatAthleteId, long displayTimeMilliseconds,
        int? finishOrder, decimal? wind, Guid? operationId = null, CancellationToken ct = default,
        string? source = null) =>
        Queueable(
            Make(OperationKind.TrackResult, operationId, heatId, heatAthleteId,
                queue.Describe($"Time {TrackTime.Format(displayTimeMilliseconds)}", heatAthleteId),
                x => x with { Milliseconds = displayTimeMilliseconds, FinishOrder = finishOrder,
                    Wind = wind, Source = source }),
            id => inner.SubmitTrackResultAsync(heatId, heatAthleteId, displayTimeMilliseconds,
                finishOrder, wind, id, ct, source));

    /// <summary>
    /// Reaction times are not queued. They go straight to inner, and any failure reaches the
    /// caller.
    /// </summary>
    public Task SetReactionTimesAsync(Guid heatId, IReadOnlyList<ReactionTimeInfo> reactionTimes,
        CancellationToken ct = default) =>
        inner.SetReactionTimesAsync(heatId, reactionTimes, ct);

    /// <summary>
    /// The photo-finish picture is sent through unqueued, so an offline failure is not kept for
    /// later.
    /// </summary>
    public Task SetPhotoFinishAsync(Guid heatId, byte[] picture, CancellationToken ct = default) =>
        inner.SetPhotoFinishAsync(heatId, picture, ct);

    /// <summary>
    /// Its label comes from StatusLabel, and the stored fields are only Status and Reason. The kind
    /// is TrackStatus, which keeps it apart from the field and vertical status setters below that
    /// store the same fields.
    /// </summary>
    public Task SetParticipationStatusAsync(Guid heatId, Guid heatAthleteId, ParticipationStatus status,
        string? reason = null, Guid? operationId = null, CancellationToken ct = default) =>
        Queueable(
            Make(OperationKind.TrackStatus, operationId, heatId, heatAthleteId,
                queue.Describe(StatusLabel(status, reason), heatAthleteId),
                x => x with { Status = status, Reason = reason }),
            id => inner.SetParticipationStatusAsync(heatId, heatAthleteId, status, reason, id, ct));

    /// <summary>
    /// When the outcome is Valid and no distance is given, the label shows Measure.Format(0).
    /// Any other outcome shows its enum name.
    /// </summary>
    public Task SubmitFieldAttemptAsync(Guid heatId, Guid heatAthleteId, int attemptNumber,
        FieldAttemptOutcome outcome, int? distanceCentimetres, decimal? wind, Guid? operationId = null,
        CancellationToken ct = default) =>
        Queueable(
            Make(OperationKind.FieldAttempt, operationId, heatId, heatAthleteId,
                queue.Describe($"Attempt {attemptNumber}: {(outcome == FieldAttemptOutcome.Valid ? Measure.Format(distanceCentimetres ?? 0) : outcome.ToString())}", heatAthleteId),
                x => x with { AttemptNumber = attemptNumber, FieldOutcome = outcome,
                    DistanceCentimetres = distanceCentimetres, Wind = wind }),
            id => inner.SubmitFieldAttemptAsync(heatId, heatAthleteId, attemptNumber, outcome,
                distanceCentimetres, wind, id, ct));

    /// <summary>
    /// Same shape as the track status setter, recorded with the FieldStatus kind and sent through
    /// the field-specific inner call.
    /// </summary>
    public Task SetFieldParticipationStatusAsync(Guid heatId, Guid heatAthleteId, ParticipationStatus status,
        string? reason = null, Guid? operationId = null, CancellationToken ct = default) =>
        Queueable(
            Make(OperationKind.FieldStatus, operationId, heatId, heatAthleteId,
                queue.Describe(StatusLabel(status, reason), heatAthleteId),
                x => x with { Status = status, Reason = reason }),
            id => inner.SetFieldParticipationStatusAsync(heatId, heatAthleteId, status, reason, id, ct));

    /// <summary>
    /// The label is the formatted height followed by the outcome's enum name. Only height and
    /// outcome are stored, and no wind is carried for vertical attempts.
    /// </summary>
    public Task SubmitVerticalAttemptAsync(Guid heatId, Guid heatAthleteId, int heightCentimetres,
        VerticalAttemptOutcome outcome, Guid? operationId = null, CancellationToken ct = default) =>
        Queueable(
            Make(OperationKind.VerticalAttempt, operationId, heatId, heatAthleteId,
                queue.Describe($"{Measure.Format(heightCentimetres)} {outcome}", heatAthleteId),
                x => x with { HeightCentimetres = heightCentimetres, VerticalOutcome = outcome }),
            id => inner.SubmitVerticalAttemptAsync(heatId, heatAthleteId, heightCentimetres, outcome, id, ct));

    /// <summary>
    /// Vertical counterpart of the status setters, using the VerticalStatus kind.
    /// </summary>
    public Task SetVerticalParticipationStatusAsync(Guid heatId, Guid heatAthleteId,
        ParticipationStatus status, string? reason = null, Guid? operationId = null,
        CancellationToken ct = default) =>
        Queueable(
            Make(OperationKind.VerticalStatus, operationId, heatId, heatAthleteId,
                queue.Describe(StatusLabel(status, reason), heatAthleteId),
                x => x with { Status = status, Reason = reason }),
            id => inner.SetVerticalParticipationStatusAsync(heatId, heatAthleteId, status, reason, id, ct));

    /// <summary>
    /// Only the outcome is stored. The operation has no height, and its label is "Jump-off " plus
    /// the outcome name.
    /// </summary>
    public Task SubmitJumpOffAttemptAsync(Guid heatId, Guid heatAthleteId,
        VerticalAttemptOutcome outcome, Guid? operationId = null, CancellationToken ct = default) =>
        Queueable(
            Make(OperationKind.JumpOffAttempt, operationId, heatId, heatAthleteId,
                queue.Describe($"Jump-off {outcome}", heatAthleteId),
                x => x with { VerticalOutcome = outcome }),
            id => inner.SubmitJumpOffAttemptAsync(heatId, heatAthleteId, outcome, id, ct));

    /// <summary>
    /// Login is neither queued nor cached, so it fails outright when the server cannot be reached.
    /// </summary>
    public Task<UserSession> LoginAsync(string userName, string password, CancellationToken ct = default) =>
        inner.LoginAsync(userName, password, ct);

    // ---------------------------------------------------------------
    // Reading — pass through, and remember what came back, so the read surface can still be
    // shown when the connection is gone.

    public event Action<bool>? Answered;

    /// <summary>
    /// Cached under the fixed key "competitions". The withWaiting function returns its input
    /// unchanged, and no heat id is given, so Kept always returns the fetched list as it is.
    /// </summary>
    public Task<IReadOnlyList<CompetitionInfo>> GetCompetitionsAsync(CancellationToken ct = default) =>
        Kept<IReadOnlyList<CompetitionInfo>, List<CompetitionInfo>>("competitions",
            () => inner.GetCompetitionsAsync(ct), (kept, _) => kept);

    /// <summary>
    /// The key includes the competition id in "N" format, which is 32 hex digits with no hyphens.
    /// Each competition's event list is therefore kept separately.
    /// </summary>
    public Task<IReadOnlyList<CompetitionEventInfo>> GetEventsAsync(Guid competitionId,
        CancellationToken ct = default) =>
        Kept<IReadOnlyList<CompetitionEventInfo>, List<CompetitionEventInfo>>($"events-{competitionId:N}",
            () => inner.GetEventsAsync(competitionId, ct), (kept, _) => kept);

    /// <summary>
    /// The key "heat-" plus the id is the same for track, field and vertical reads, so reading one
    /// heat id through two of these methods stores both under one key. When the heat has pending
    /// operations, OfflineHeatView.Track builds the returned view.
    /// </summary>
    public Task<TrackHeatInfo> GetTrackHeatAsync(Guid heatId, CancellationToken ct = default) =>
        Kept<TrackHeatInfo, TrackHeatInfo>($"heat-{heatId:N}", () => inner.GetTrackHeatAsync(heatId, ct), OfflineHeatView.Track, heatId);

    /// <summary>
    /// Same key scheme as the track read, with the field view builder used when saves are waiting.
    /// </summary>
    public Task<FieldHeatInfo> GetFieldHeatAsync(Guid heatId, CancellationToken ct = default) =>
        Kept<FieldHeatInfo, FieldHeatInfo>($"heat-{heatId:N}", () => inner.GetFieldHeatAsync(heatId, ct), OfflineHeatView.Field, heatId);

    /// <summary>
    /// Same key scheme again, with the vertical view builder.
    /// </summary>
    public Task<VerticalHeatInfo> GetVerticalHeatAsync(Guid heatId, CancellationToken ct = default) =>
        Kept<VerticalHeatInfo, VerticalHeatInfo>($"heat-{heatId:N}", () => inner.GetVerticalHeatAsync(heatId, ct), OfflineHeatView.Vertical, heatId);

    /// <summary>
    /// Fetch, remember what came back, and—when this heat has results waiting behind the save
    /// already in flight—say so. Every failure passes through untouched: the caller's catch
    /// decides what an unreachable server means on its surface, not this class.
    /// </summary>
    private async Task<T> Kept<T, TStored>(string key, Func<Task<T>> fetch, Func<T, IReadOnlyList<QueuedOperation>, T>? withWaiting, Guid? heatId = null) where TStored : class, T
    {
        // If the fetch throws, the method stops here. Nothing is remembered and Answered is not
        // raised.
        var answer = await fetch();
        // Raised only with true, and only after a successful fetch. Handlers run synchronously
        // before the answer is cached.
        Answered?.Invoke(true);
        // What is stored is the server's own answer, taken before any pending operations are laid
        // over it.
        queue.Remember(key, answer);
        // Any failed check returns the fetched answer untouched. A null answer fails the "is"
        // test. List reads pass no heat id and leave here. A heat with nothing pending also leaves
        // here, so no view is rebuilt for it.
        if (answer is not TStored || withWaiting is null || heatId is null || !queue.HasPendingFor(heatId.Value))
            return answer;

        // The queue's Pending list is passed as it is, with no filtering here. Any narrowing to
        // this heat is left to the view function.
        return withWaiting(answer, queue.Pending);
    }

    /// <summary>
    /// This and every call below go straight to inner, with no queueing and no caching. Their
    /// exceptions reach the caller unchanged.
    /// </summary>
    public Task<RelayRunnersInfo> GetRelayRunnersAsync(Guid heatId, CancellationToken ct = default) =>
        inner.GetRelayRunnersAsync(heatId, ct);

    public Task SetRelayRunnersAsync(Guid heatId, Guid heatAthleteId, IReadOnlyList<Guid?> athleteIds,
        CancellationToken ct = default) =>
        inner.SetRelayRunnersAsync(heatId, heatAthleteId, athleteIds, ct);

    /// <summary>
    /// Timing-clock commands are passed through as they are. The elapsed time and wind stay
    /// optional.
    /// </summary>
    public Task TeleClockAsync(Guid competitionId, string channel, string command, long? elapsedMs = null,
        string? wind = null, CancellationToken ct = default) =>
        inner.TeleClockAsync(competitionId, channel, command, elapsedMs, wind, ct);

    public Task StartHeatAsync(Guid heatId, CancellationToken ct = default) =>
        inner.StartHeatAsync(heatId, ct);

    public Task CloseHeatAsync(Guid heatId, CancellationToken ct = default) =>
        inner.CloseHeatAsync(heatId, ct);

    public Task SetOutOfCompetitionAsync(Guid heatId, Guid heatAthleteId, bool outOfCompetition,
        CancellationToken ct = default) =>
        inner.SetOutOfCompetitionAsync(heatId, heatAthleteId, outOfCompetition, ct);

    public Task ReopenHeatAsync(Guid heatId, CancellationToken ct = default) =>
        inner.ReopenHeatAsync(heatId, ct);

    /// <summary>
    /// A clear is sent at once even while saves are waiting in the queue, so it is not held behind
    /// them.
    /// </summary>
    public Task ClearTrackResultAsync(Guid heatId, Guid heatAthleteId, CancellationToken ct = default) =>
        inner.ClearTrackResultAsync(heatId, heatAthleteId, ct);

    /// <summary>
    /// Removing a field attempt passes through by attempt number and is not queued.
    /// </summary>
    public Task RemoveFieldAttemptAsync(Guid heatId, Guid heatAthleteId, int attemptNumber, CancellationToken ct = default) =>
        inner.RemoveFieldAttemptAsync(heatId, heatAthleteId, attemptNumber, ct);

    public Task RemoveLastVerticalAttemptAsync(Guid heatId, Guid heatAthleteId, CancellationToken ct = default) =>
        inner.RemoveLastVerticalAttemptAsync(heatId, heatAthleteId, ct);

    public Task<IReadOnlyList<EntryLogRow>> GetEntryLogAsync(Guid competitionId, CancellationToken ct = default) =>
        inner.GetEntryLogAsync(competitionId, ct);

    public Task MarkEntryLogReadAsync(Guid competitionId, CancellationToken ct = default) =>
        inner.MarkEntryLogReadAsync(competitionId, ct);

    public Task GenerateStartListAsync(Guid competitionEventId, CancellationToken ct = default) =>
        inner.GenerateStartListAsync(competitionEventId, ct);

    /// <summary>
    /// The version answer may be null, and it is passed back unchanged.
    /// </summary>
    public Task<ResultsAppVersion?> GetResultsAppVersionAsync(CancellationToken ct = default) =>
        inner.GetResultsAppVersionAsync(ct);

    public Task<byte[]?> GetLynxFileAsync(Guid competitionId, string file, DateOnly? date = null,
        CancellationToken ct = default) =>
        inner.GetLynxFileAsync(competitionId, file, date, ct);

    public Task<AttemptClockStateInfo?> GetAttemptClockAsync(Guid heatId, CancellationToken ct = default) =>
        inner.GetAttemptClockAsync(heatId, ct);

    public Task<AttemptClockStateInfo?> StartAttemptClockAsync(Guid heatId, int? seconds = null,
        CancellationToken ct = default) =>
        inner.StartAttemptClockAsync(heatId, seconds, ct);

    public Task<AttemptClockStateInfo?> StopAttemptClockAsync(Guid heatId, CancellationToken ct = default) =>
        inner.StopAttemptClockAsync(heatId, ct);

    public Task SendTakeoffImageAsync(Guid competitionId, string fileName, byte[] picture,
        CancellationToken ct = default) =>
        inner.SendTakeoffImageAsync(competitionId, fileName, picture, ct);

    /// <summary>
    /// The integer returned by inner is passed back as is.
    /// </summary>
    public Task<int> GiveYellowCardAsync(Guid heatId, Guid heatAthleteId, string note,
        CancellationToken ct = default) =>
        inner.GiveYellowCardAsync(heatId, heatAthleteId, note, ct);

    public Task GiveRedCardAsync(Guid heatId, Guid heatAthleteId, string note, CancellationToken ct = default) =>
        inner.GiveRedCardAsync(heatId, heatAthleteId, note, ct);

    public Task<bool> ToggleMarkAsync(Guid heatId, Guid heatAthleteId, string mark,
        CancellationToken ct = default) =>
        inner.ToggleMarkAsync(heatId, heatAthleteId, mark, ct);

    public Task<FalseStartInfo?> FalseStartAsync(Guid heatId, Guid heatAthleteId,
        CancellationToken ct = default) =>
        inner.FalseStartAsync(heatId, heatAthleteId, ct);

    public Task SetFieldOutOfCompetitionAsync(Guid heatId, Guid heatAthleteId, bool outOfCompetition,
        CancellationToken ct = default) =>
        inner.SetFieldOutOfCompetitionAsync(heatId, heatAthleteId, outOfCompetition, ct);

    public Task SetVerticalOutOfCompetitionAsync(Guid heatId, Guid heatAthleteId, bool outOfCompetition,
        CancellationToken ct = default) =>
        inner.SetVerticalOutOfCompetitionAsync(heatId, heatAthleteId, outOfCompetition, ct);

    public Task MarkResultsCheckedAsync(Guid heatId, CancellationToken ct = default) =>
        inner.MarkResultsCheckedAsync(heatId, ct);

    public Task MarkResultsOfficialAsync(Guid heatId, CancellationToken ct = default) =>
        inner.MarkResultsOfficialAsync(heatId, ct);

    public Task CloseFieldHeatAsync(Guid heatId, CancellationToken ct = default) =>
        inner.CloseFieldHeatAsync(heatId, ct);

    public Task CloseVerticalHeatAsync(Guid heatId, CancellationToken ct = default) =>
        inner.CloseVerticalHeatAsync(heatId, ct);

    public Task<IReadOnlyList<RoundInfo>> GetRoundsAsync(Guid competitionEventId, CancellationToken ct = default) =>
        inner.GetRoundsAsync(competitionEventId, ct);

    public Task AddRoundAsync(Guid competitionEventId, int heatCount, string name, int qualifiedByRank,
        int qualifiedByTime, int? normCentimetres, CancellationToken ct = default) =>
        inner.AddRoundAsync(competitionEventId, heatCount, name, qualifiedByRank, qualifiedByTime,
            normCentimetres, ct);

    public Task<HeatSettingsInfo> GetHeatSettingsAsync(Guid heatId, CancellationToken ct = default) =>
        inner.GetHeatSettingsAsync(heatId, ct);

    public Task SetHeatSettingsAsync(Guid heatId, HeatSettingsInfo settings, CancellationToken ct = default) =>
        inner.SetHeatSettingsAsync(heatId, settings, ct);

    /// <summary>
    /// A null height is forwarded unchanged.
    /// </summary>
    public Task SetBarAsync(Guid heatId, int? heightCentimetres, CancellationToken ct = default) =>
        inner.SetBarAsync(heatId, heightCentimetres, ct);

    public Task MoveBarAsync(Guid heatId, int direction, int stepCentimetres, int? fromCentimetres,
        CancellationToken ct = default) =>
        inner.MoveBarAsync(heatId, direction, stepCentimetres, fromCentimetres, ct);

    public Task SetBarScheduleAsync(Guid heatId, IReadOnlyList<int> heights, CancellationToken ct = default) =>
        inner.SetBarScheduleAsync(heatId, heights, ct);

    public Task SetInitialHeightAsync(Guid heatId, Guid heatAthleteId, int? heightCentimetres,
        CancellationToken ct = default) =>
        inner.SetInitialHeightAsync(heatId, heatAthleteId, heightCentimetres, ct);

    public Task SetWindMeasuredAsync(Guid competitionEventId, bool? measured, CancellationToken ct = default) =>
        inner.SetWindMeasuredAsync(competitionEventId, measured, ct);

    public Task<NextRoundProposalInfo> GetNextRoundAsync(Guid roundId, CancellationToken ct = default) =>
        inner.GetNextRoundAsync(roundId, ct);

    public Task<NextRoundProposalInfo> GenerateNextRoundAsync(Guid roundId,
        IReadOnlyList<NextRoundSelectionInfo> athletes, CancellationToken ct = default, bool draw = false) =>
        inner.GenerateNextRoundAsync(roundId, athletes, ct, draw);

    /// <summary>
    /// Starting a jump-off passes through unqueued, while the jump-off attempts above are
    /// queueable.
    /// </summary>
    public Task StartJumpOffAsync(Guid heatId, int startHeightCentimetres, int stepCentimetres,
        CancellationToken ct = default) =>
        inner.StartJumpOffAsync(heatId, startHeightCentimetres, stepCentimetres, ct);

    // ---------------------------------------------------------------

    private static string StatusLabel(ParticipationStatus status, string? reason)
    {
        // Retired always shows as "r". Every other status shows its enum name in upper case,
        // invariant of culture.
        var label = status == ParticipationStatus.Retired ? "r" : status.ToString().ToUpperInvariant();
        // A reason that is null, empty or only whitespace is dropped. Otherwise it is trimmed and
        // appended after one space, so Retired with "  cramp " gives "r cramp".
        return string.IsNullOrWhiteSpace(reason) ? label : $"{label} {reason.Trim()}";
    }

    /// <summary>
    /// Each call gets the caller's operation id, or else a fresh one, and a CreatedAt from the
    /// injected clock, and UserName may be null. fill adds the kind-specific fields through a with
    /// expression, so it returns a new copy.
    /// </summary>
    private QueuedOperation Make(OperationKind kind, Guid? operationId, Guid heatId, Guid heatAthleteId,
        string description, Func<QueuedOperation, QueuedOperation> fill) =>
        fill(new QueuedOperation
        {
            Id = operationId ?? Guid.NewGuid(),
            CreatedAt = clock.GetUtcNow(),
            UserName = currentUserName(),
            Kind = kind,
            HeatId = heatId,
            HeatAthleteId = heatAthleteId,
            Description = description
        });

    /// <summary>
    /// This task completes normally both when the send succeeds and when the operation is queued.
    /// The caller can't tell from the task alone whether the save reached the server.
    /// </summary>
    private async Task Queueable(QueuedOperation operation, Func<Guid, Task> send)
    {
        // One serialised lane: if anything is already waiting, this goes behind it without a try —
        // it was typed later than what is waiting, so it has to land later.
        if (queue.HasPending)
        {
            // Never sent, so nothing can have reached the server; connectionFailed stays false.
            queue.Enqueue(operation, connectionFailed: false);
            // Returning here skips the send entirely. The operation's id is kept for when the
            // queue later sends it.
            return;
        }

        // The try is reached only when nothing is pending, so at most one direct send path runs
        // per call.
        try
        {
            // The operation's id is passed as the operation id, so the queued copy and this
            // attempt share it.
            await send(operation.Id);
        }
        catch (Exception exception) when (OfflineQueue.IsTransient(exception))
        {
            // Only transient failures are queued, judged by OfflineQueue.IsTransient. Any other
            // exception escapes the filter, is not queued and reaches the caller.
            queue.Enqueue(operation, connectionFailed: true);
        }
    }
}
