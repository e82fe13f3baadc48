/*
 * Immutable track heat snapshot: statuses, optional actual start and finish, athletes; both wind
 * flags default to true and Precision to null.
 */
namespace EvnoVik.Desktop.Core.Api;

public sealed record TrackHeatInfo(Guid HeatId, int Number, HeatStatus Status, ResultStatus ResultStatus, DateTimeOffset? ActualStart, DateTimeOffset? ActualFinish, IReadOnlyList<TrackHeatAthleteInfo> Athletes, bool WindMeasured = true, bool WindCanMeasure = true, string? Precision = null);
