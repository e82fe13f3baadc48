using System;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// A heat as the heat list shows it, or a header that starts a new day.
/// </summary>
/// <param name="HeatId">That which identifies the heat.</param>
/// <param name="EventName">The name of the event that the heat belongs to.</param>
/// <param name="DisciplineType">The discipline the event carries.</param>
/// <param name="HeatNumber">The number of the heat within its round.</param>
/// <param name="Status">Whether the heat is still to go, running, or done.</param>
/// <param name="ResultStatus">How the result of the heat stands.</param>
/// <param name="EventId">That which identifies the event.</param>
/// <param name="RoundName">
/// The name of the round - "Final", "Prelims" - or an empty string when there is none.
/// </param>
/// <param name="Date">The day the event is raced on when the server holds one.</param>
/// <param name="Time">The time it is raced at when the server holds one.</param>
/// <param name="IsHeader">
/// Whether this is a marker dividing one day's events from the next, not a heat at all.
/// </param>
/// <param name="EventNumber">The number of the event.</param>
/// <param name="RoundNumber">The number of the round within its event - 1 being the first.</param>
/// <param name="NeedsStartList">Whether the heat has no start list yet.</param>
public sealed record HeatListItem(Guid HeatId, string EventName,
                                  DisciplineType DisciplineType, int HeatNumber,
                                  HeatStatus Status, ResultStatus ResultStatus,
                                  Guid EventId = default, string RoundName = "",
                                  DateOnly? Date = null, TimeOnly? Time = null,
                                  bool IsHeader = false, int EventNumber = 1, int RoundNumber = 1,
                                  bool NeedsStartList = false)
{
  /// <summary>
  /// The time the heat is raced at, as the list draws it - "09:30", or nothing.
  /// </summary>
  public string TimeText => Time?.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;

  /// <summary>
  /// The word for a heat in this discipline - "heat" in track and relay, "flight" otherwise.
  /// </summary>
  public string Word =>
    DisciplineType is DisciplineType.Track or DisciplineType.Relay ? Loc.T("heat") : Loc.T("flight");

  /// <summary>
  /// Whether this is the heat that is raced now.
  /// </summary>
  public bool IsInProgress => Status == HeatStatus.InProgress;

  /// <summary>
  /// Whether this is a heat that has been decided.
  /// </summary>
  public bool IsClosed => Status == HeatStatus.Closed;

  /// <summary>
  /// The heat as a referee reads it - "09:30  100m - Final - Heat 3 [Closed, Protest]" - or its
  /// day's header.
  /// </summary>
  public string Label
  {
    get
    {
      // A header is checked first and shows only its date, or nothing when Date is null. No heat
      // field is read.
      if (IsHeader)
        return Date?.ToString("dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;

      // A heat with no start list shows only its time and event name, with no round, number or
      // state.
      if (NeedsStartList)
        return (TimeText.Length > 0 ? TimeText + "  " : string.Empty)
             + $"{EventName} - {Loc.T("no start list yet")}";

      // An empty RoundName drops the separator too, so the label reads "100m - Heat 3" and not
      // "100m -  - Heat 3".
      var rounds = RoundName.Length > 0 ? $" - {RoundName}" : string.Empty;
      // Status and ResultStatus are looked up by their enum member names, so renaming a member
      // changes the text key. The result part is added only for a closed heat, giving "[Closed,
      // Protest]" rather than just "[Closed]".
      var state = $"{Loc.T(Status.ToString())}{(Status == HeatStatus.Closed ? $", {Loc.T(ResultStatus.ToString())}" : string.Empty)}";

      // The time and its two spaces are left out when there is no time.
      return $"{(TimeText.Length > 0 ? TimeText + "  " : string.Empty)}{EventName}{rounds} - {Word} {HeatNumber} [{state}]";
    }
  }
}
