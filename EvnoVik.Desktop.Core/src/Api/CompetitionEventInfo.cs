/*
 * Immutable records describe a competition event and its heats; unspecified wind flags, date, time
 * and entry count default to false, null or zero.
 */
namespace EvnoVik.Desktop.Core.Api;

public sealed record CompetitionEventInfo(Guid Id, string Name, string Code, DisciplineType DisciplineType,
    string Sex, IReadOnlyList<EventHeatInfo> Heats, bool WindMeasured = false, bool WindCanMeasure = false,
    DateOnly? Date = null, TimeOnly? Time = null, int Entries = 0);

/// <summary>
/// A heat without round details defaults to round 1 with an empty round name.
/// </summary>
public sealed record EventHeatInfo(Guid HeatId, int Number, HeatStatus Status, ResultStatus ResultStatus,
    int RoundNumber = 1, string RoundName = "", DateOnly? Date = null, TimeOnly? Time = null);
