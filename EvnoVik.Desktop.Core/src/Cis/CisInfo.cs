using EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Desktop.Core.Cis;

/// <summary>
/// One timetable row: a round of one event.
/// </summary>
/// <param name="CompetitionEventId"> The unique identifier of the event. </param>
/// <param name="EventName"> The name of the event. </param>
/// <param name="DisciplineType"> The discipline of the event. </param>
/// <param name="RoundNumber"> The round number. </param>
/// <param name="RoundName"> The name of the round. </param>
/// <param name="RoundCount"> The number of rounds in the event. </param>
/// <param name="Date"> The date of the event, where it is set. </param>
/// <param name="Time"> The time of the event, where it is set. </param>
/// <param name="HeatCount"> The number of heats in the round. </param>
/// <param name="AnyClosed"> Whether any heat of the round is closed. </param>
/// <param name="AllClosed"> Whether every heat of the round is closed. </param>
public sealed record TimetableRowInfo(
    Guid CompetitionEventId, string EventName, DisciplineType DisciplineType, int RoundNumber,
    string RoundName, int RoundCount, DateOnly? Date, TimeOnly? Time, int HeatCount, bool AnyClosed,
    bool AllClosed);

/// <summary>
/// The timetable and the running order.
/// </summary>
public sealed record CisInfo(IReadOnlyList<TimetableRowInfo> Timetable, IReadOnlyList<CisHeatInfo> Running);

/// <summary>
/// One result row: an athlete of one heat.
/// </summary>
/// <param name="Rank"> The athlete's rank, where one is set. </param>
/// <param name="Bib"> The athlete's bib. </param>
/// <param name="Name"> The athlete: a family name, or a team designation. </param>
/// <param name="Lane"> The lane the athlete ran in, where one is set. </param>
/// <param name="Result"> The result, formatted for display. </param>
/// <param name="Attempts"> The attempt line. </param>
/// <param name="Wind"> The wind reading. </param>
/// <param name="Note"> The note on the result. </param>
/// <param name="Members"> The relay team's members; empty for an individual. </param>
/// <param name="StartHeight"> The height the athlete started at. </param>
/// <param name="HeightMarks"> The attempt marks per bar height, where there are any. </param>
/// <param name="Club"> The athlete's club. </param>
public sealed record ResultRowInfo(
    int? Rank, string Bib, string Name, int? Lane, string Result,
    string Attempts, string Wind, string Note, string Members = "",
    string StartHeight = "", IReadOnlyList<string>? HeightMarks = null, string Club = "");

/// <summary>
/// The result of one heat.
/// </summary>
/// <param name="HeatId"> The unique identifier of the heat. </param>
/// <param name="Number"> The heat number. </param>
/// <param name="Status"> The status of the heat. </param>
/// <param name="Rows"> The result rows. </param>
/// <param name="BarHeightCentimetres">
/// The heat's bar height, in centimetres, where one is set.
/// </param>
/// <param name="BarSchedule">
/// The bar heights of the event's scale, in centimetres, where there is one.
/// </param>
/// <param name="GridHeights">
/// The bar heights the rows' attempt marks stand on, in centimetres, where there are any.
/// </param>
public sealed record HeatResultsInfo(
    Guid HeatId, int Number, HeatStatus Status, IReadOnlyList<ResultRowInfo> Rows,
    int? BarHeightCentimetres = null, IReadOnlyList<int>? BarSchedule = null, IReadOnlyList<int>? GridHeights = null);

/// <summary>
/// One round of one event: its heats or flights with their rows.
/// </summary>
/// <param name="Discipline"> The discipline of the event. </param>
/// <param name="Heats"> The heats or flights of the round, by number. </param>
/// <param name="AllClosed"> Whether every heat of the round is closed. </param>
public sealed record RoundResultsInfo(DisciplineType Discipline, IReadOnlyList<HeatResultsInfo> Heats, bool AllClosed);

/// <summary>
/// A round and its summary: the rows of all its heats ranked together.
/// </summary>
public sealed record RoundWithSummaryInfo(RoundResultsInfo Round, IReadOnlyList<ResultRowInfo> Summary);
