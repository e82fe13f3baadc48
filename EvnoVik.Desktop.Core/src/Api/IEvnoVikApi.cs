/*
 * Declares the asynchronous calls the desktop client makes against the results server, addressed
 * by competition, competition event, round or heat ids, with athlete-level calls adding a
 * heatAthleteId. Reads return info objects or lists, while most writes return a bare Task.
 * Distances and bar heights travel as whole centimetres and track times as milliseconds. Several
 * writes take an optional operationId, and the offline queue's OperationKind pairs each of its
 * kinds with one of those methods. Nearly every method ends with an optional CancellationToken,
 * except where further optional parameters follow it.
 */
namespace EvnoVik.Desktop.Core.Api;

/// <summary>REST API of the results server as the desktop client uses it.</summary>
public interface IEvnoVikApi
{
    Task<UserSession> LoginAsync(string userName, string password, CancellationToken ct = default);

    Task<IReadOnlyList<CompetitionInfo>> GetCompetitionsAsync(CancellationToken ct = default);

    Task<IReadOnlyList<CompetitionEventInfo>> GetEventsAsync(Guid competitionId, CancellationToken ct = default);

    Task<IReadOnlyList<EntryLogRow>> GetEntryLogAsync(Guid competitionId, CancellationToken ct = default);

    Task MarkEntryLogReadAsync(Guid competitionId, CancellationToken ct = default);

    Task GenerateStartListAsync(Guid competitionEventId, CancellationToken ct = default);

    Task<ResultsAppVersion> GetResultsAppVersionAsync(CancellationToken ct = default);

    Task<TrackHeatInfo> GetTrackHeatAsync(Guid heatId, CancellationToken ct = default);

    Task<RelayRunnersInfo> GetRelayRunnersAsync(Guid heatId, CancellationToken ct = default);

    /// <summary>
    /// The athleteIds entries are nullable, so a position in the list can carry no athlete.
    /// </summary>
    Task SetRelayRunnersAsync(Guid heatId, Guid heatAthleteId, IReadOnlyList<Guid?> athleteIds, CancellationToken ct = default);

    Task StartHeatAsync(Guid heatId, CancellationToken ct = default);

    /// <summary>
    /// The time is a long count of milliseconds, and wind is a nullable decimal. Because source
    /// comes after ct, a caller that sets source must name it or supply ct first.
    /// </summary>
    Task SubmitTrackResultAsync(Guid heatId, Guid heatAthleteId, long displayTimeMilliseconds, int? finishOrder, decimal? wind, Guid? operationId = null, CancellationToken ct = default, string? source = null);

    Task SetReactionTimesAsync(Guid heatId, IReadOnlyList<ReactionTimeInfo> reactionTimes, CancellationToken ct = default);

    Task SetPhotoFinishAsync(Guid heatId, byte[] picture, CancellationToken ct = default);

    /// <summary>
    /// The command and channel are free strings, and wind is passed as a string here, unlike the
    /// decimal used by the result submissions.
    /// </summary>
    Task TeleClockAsync(Guid competitionId, string channel, string command, long? elapsedMs = null, string? wind = null, CancellationToken ct = default);

    Task SetParticipationStatusAsync(Guid heatId, Guid heatAthleteId, ParticipationStatus status, string? reason = null, Guid? operationId = null, CancellationToken ct = default);

    Task CloseHeatAsync(Guid heatId, CancellationToken ct = default);

    Task SetOutOfCompetitionAsync(Guid heatId, Guid heatAthleteId, bool outOfCompetition, CancellationToken ct = default);

    Task ReopenHeatAsync(Guid heatId, CancellationToken ct = default);

    Task ClearTrackResultAsync(Guid heatId, Guid heatAthleteId, CancellationToken ct = default);

    Task RemoveFieldAttemptAsync(Guid heatId, Guid heatAthleteId, int attemptNumber, CancellationToken ct = default);

    Task RemoveLastVerticalAttemptAsync(Guid heatId, Guid heatAthleteId, CancellationToken ct = default);

    /// <summary>
    /// The file comes back as raw bytes; a null date leaves the day unspecified in the call.
    /// </summary>
    Task<byte[]> GetLynxFileAsync(Guid competitionId, string file, DateOnly? date = null, CancellationToken ct = default);

    Task<AttemptClockStateInfo> GetAttemptClockAsync(Guid heatId, CancellationToken ct = default);

    /// <summary>
    /// Start and stop both return AttemptClockStateInfo, the same type GetAttemptClockAsync reads.
    /// A null seconds value passes no duration.
    /// </summary>
    Task<AttemptClockStateInfo> StartAttemptClockAsync(Guid heatId, int? seconds = null, CancellationToken ct = default);

    Task<AttemptClockStateInfo> StopAttemptClockAsync(Guid heatId, CancellationToken ct = default);

    Task SendTakeoffImageAsync(Guid competitionId, string fileName, byte[] picture, CancellationToken ct = default);

    Task<int> GiveYellowCardAsync(Guid heatId, Guid heatAthleteId, string note, CancellationToken ct = default);

    Task GiveRedCardAsync(Guid heatId, Guid heatAthleteId, string note, CancellationToken ct = default);

    Task<bool> ToggleMarkAsync(Guid heatId, Guid heatAthleteId, string mark, CancellationToken ct = default);

    Task<FalseStartInfo> FalseStartAsync(Guid heatId, Guid heatAthleteId, CancellationToken ct = default);

    Task SetFieldOutOfCompetitionAsync(Guid heatId, Guid heatAthleteId, bool outOfCompetition, CancellationToken ct = default);

    Task SetVerticalOutOfCompetitionAsync(Guid heatId, Guid heatAthleteId, bool outOfCompetition, CancellationToken ct = default);

    Task MarkResultsCheckedAsync(Guid heatId, CancellationToken ct = default);

    Task MarkResultsOfficialAsync(Guid heatId, CancellationToken ct = default);

    Task<FieldHeatInfo> GetFieldHeatAsync(Guid heatId, CancellationToken ct = default);

    /// <summary>
    /// The attemptNumber identifies the attempt slot; RemoveFieldAttemptAsync takes the same number
    /// to undo it. The distance is nullable, so a foul or pass outcome can be sent without one.
    /// </summary>
    Task SubmitFieldAttemptAsync(Guid heatId, Guid heatAthleteId, int attemptNumber, FieldAttemptOutcome outcome, int? distanceCentimetres, decimal? wind, Guid? operationId = null, CancellationToken ct = default);

    Task SetFieldParticipationStatusAsync(Guid heatId, Guid heatAthleteId, ParticipationStatus status, string? reason = null, Guid? operationId = null, CancellationToken ct = default);

    Task CloseFieldHeatAsync(Guid heatId, CancellationToken ct = default);

    Task<VerticalHeatInfo> GetVerticalHeatAsync(Guid heatId, CancellationToken ct = default);

    /// <summary>
    /// The bar height is required here, while SubmitJumpOffAttemptAsync takes no height at all.
    /// </summary>
    Task SubmitVerticalAttemptAsync(Guid heatId, Guid heatAthleteId, int heightCentimetres, VerticalAttemptOutcome outcome, Guid? operationId = null, CancellationToken ct = default);

    Task SetVerticalParticipationStatusAsync(Guid heatId, Guid heatAthleteId, ParticipationStatus status, string? reason = null, Guid? operationId = null, CancellationToken ct = default);

    Task CloseVerticalHeatAsync(Guid heatId, CancellationToken ct = default);

    Task<IReadOnlyList<RoundInfo>> GetRoundsAsync(Guid competitionEventId, CancellationToken ct = default);

    Task<HeatSettingsInfo> GetHeatSettingsAsync(Guid heatId, CancellationToken ct = default);

    Task SetHeatSettingsAsync(Guid heatId, HeatSettingsInfo settings, CancellationToken ct = default);

    /// <summary>
    /// A null height is accepted, so the bar can be set to no value.
    /// </summary>
    Task SetBarAsync(Guid heatId, int? heightCentimetres, CancellationToken ct = default);

    /// <summary>
    /// Direction is a plain int and the step is in centimetres; fromCentimetres is optional and may
    /// be left null.
    /// </summary>
    Task MoveBarAsync(Guid heatId, int direction, int stepCentimetres, int? fromCentimetres, CancellationToken ct = default);

    Task SetBarScheduleAsync(Guid heatId, IReadOnlyList<int> heights, CancellationToken ct = default);

    Task SetInitialHeightAsync(Guid heatId, Guid heatAthleteId, int? heightCentimetres, CancellationToken ct = default);

    /// <summary>
    /// Measured is a nullable bool, so the call can send true, false or no value.
    /// </summary>
    Task SetWindMeasuredAsync(Guid competitionEventId, bool? measured, CancellationToken ct = default);

    Task<NextRoundProposalInfo> GetNextRoundAsync(Guid roundId, CancellationToken ct = default);

    /// <summary>
    /// Qualification counts by rank and by time are separate ints, and the centimetre norm is
    /// optional.
    /// </summary>
    Task AddRoundAsync(Guid competitionEventId, int heatCount, string name, int qualifiedByRank, int qualifiedByTime, int? normCentimetres, CancellationToken ct = default);

    /// <summary>
    /// GetNextRoundAsync and this method return the same proposal type. The draw flag comes after
    /// ct, so callers must name it.
    /// </summary>
    Task<NextRoundProposalInfo> GenerateNextRoundAsync(Guid roundId, IReadOnlyList<NextRoundSelectionInfo> athletes, CancellationToken ct = default, bool draw = false);

    Task StartJumpOffAsync(Guid heatId, int startHeightCentimetres, int stepCentimetres, CancellationToken ct = default);

    /// <summary>
    /// Unlike SubmitVerticalAttemptAsync, no height is passed; only the outcome and optional
    /// operationId are sent.
    /// </summary>
    Task SubmitJumpOffAttemptAsync(Guid heatId, Guid heatAthleteId, VerticalAttemptOutcome outcome, Guid? operationId = null, CancellationToken ct = default);
}
