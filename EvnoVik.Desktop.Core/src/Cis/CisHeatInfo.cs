namespace EvnoVik.Desktop.Core.Cis;

/// <summary>One athlete's acknowledgement line as the CIS products carry it.</summary>
/// <param name="Bib">The athlete's bib for this event.</param>
/// <param name="Name">Full display name; empty when unknown.</param>
/// <param name="Result">Result text (e.g. "11.42").</param>
/// <param name="Rank">Standings rank (e.g. "1" or "").</param>
/// <param name="Club">Club code; may be empty.</param>
public sealed record CisAthleteInfo(
    string Bib,
    string Name,
    string Result,
    string Rank,
    string Club = "");

/// <summary>
/// The CIS client's current heat state, read back in one call.
/// <paramref name="Round"/> and <paramref name="Bar"/> are field-event
/// fields. <paramref name="Heights"/> is the bar ladder. A
/// <see langword="null"/> <paramref name="Last"/> or <paramref name="Next"/>
/// means no neighbour exists.
/// </summary>
public sealed record CisHeatInfo(
    Guid EventId,
    int RoundNumber,
    int HeatNumber,
    string EventName,
    string RoundName,
    int HeatCount,
    Api.DisciplineType Discipline,
    CisAthleteInfo? Last,
    CisAthleteInfo? Now,
    CisAthleteInfo? Next,
    CisMark Mark,
    string Round,
    string Bar,
    AttemptClockInfo? Clock = null,
    IReadOnlyList<int>? Heights = null,
    int? BarCentimetres = null,
    IReadOnlyList<CisAthleteInfo>? StartingLater = null);

/// <summary>
/// The clock the CIS client is showing for its current attempt.
/// </summary>
/// <param name="Seconds">The allowed time, in seconds.</param>
/// <param name="StartedAt">When the running clock was started.</param>
/// <param name="Remaining">Seconds left right now; may be negative.</param>
public sealed record AttemptClockInfo(
    Guid HeatAthleteId,
    string Bib,
    string Name,
    int Seconds,
    DateTimeOffset StartedAt,
    double Remaining)
{
    /// <summary>m:ss, rounded up — 60.0s reads "1:00", negatives "0:00".</summary>
    public string Text
    {
        // This is recomputed from Remaining on every read, but Remaining is fixed when the record
        // is built, so the text only changes with a new record.
        get
        {
            // Rounding up means any positive time left shows at least "0:01", so "0:00" appears
            // only once State reads "over". Clamping at zero keeps overtime from showing a minus
            // sign. For example, 74.3 becomes 75 and reads "1:15".
            int whole = (int)Math.Ceiling(Math.Max(0, Remaining));
            // Minutes are not padded or capped, while seconds always take two digits: 125 gives
            // "2:05" and 3600 gives "60:00".
            return $"{whole / 60}:{whole % 60:00}";
        }
    }

    /// <summary>"over" / "warn" / "".</summary>
    public string State => Remaining <= 0 ? "over" : Remaining <= 15 ? "warn" : "";
}
