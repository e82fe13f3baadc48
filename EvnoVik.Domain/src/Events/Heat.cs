using EvnoVik.Domain.Common;
using EvnoVik.Domain.Results;

namespace EvnoVik.Domain.Events;

/// <summary>
/// A heat of a round.
/// </summary>
public sealed class Heat : Entity
{
    public Guid RoundId { get; private set; }

    public int Number { get; private set; }

    public HeatStatus Status { get; private set; }

    /// <summary>
    /// Live while the heat is run, Unofficial on Close, then Checked, then Official. Reopen puts it
    /// back to Live.
    /// </summary>
    public ResultStatus ResultStatus { get; private set; }

    public DateTimeOffset? ActualStart { get; private set; }

    /// <summary>
    /// Cleared again by Reopen. ActualStart is kept from the first Start.
    /// </summary>
    public DateTimeOffset? ActualFinish { get; private set; }

    public decimal? Wind { get; private set; }

    public bool HandTimed { get; private set; }

    /// <summary>
    /// The bar height of a vertical jump, in centimetres.
    /// </summary>
    public int? BarHeightCentimetres { get; private set; }

    /// <summary>
    /// Sets the bar height; null clears it.
    /// </summary>
    public void SetBar(int? centimetres)
    {
        // Null matches neither bound and passes, which is how the height is cleared. The range is
        // 20 to 900 cm.
        if (centimetres is < 20 or > 900)
        {
            throw new DomainException("The bar height must be between 0.20 m and 9.00 m.");
        }

        BarHeightCentimetres = centimetres;
    }

    /// <summary>
    /// Every height of the competition, in ascending order and comma-separated —
    /// "220,230,235".
    /// </summary>
    public string? BarSchedule { get; private set; }

    /// <summary>
    /// Sets the bar schedule; the heights must go up.
    /// </summary>
    public void SetBarSchedule(IReadOnlyList<int> heights)
    {
        if (heights.Count > 80)
        {
            throw new DomainException("At most 80 heights can be listed.");
        }

        // The same 20 to 900 cm range as SetBar.
        if (heights.Any(x => x is < 20 or > 900))
        {
            throw new DomainException("Every height must be between 0.20 m and 9.00 m.");
        }

        // Adjacent pairs must rise strictly: "220,230,230" is refused. An empty list or a single
        // height passes.
        if (heights.Zip(heights.Skip(1)).Any(p => p.Second <= p.First))
        {
            throw new DomainException("The heights must go up, each one higher than the one before.");
        }

        // An empty list is stored as null, so BarHeights returns no heights either way. BarHeights
        // parses back exactly this comma-joined form.
        BarSchedule = heights.Count == 0 ? null : string.Join(",", heights);
    }

    /// <summary>
    /// The heights of the competition; none, unless the referees have listed them.
    /// </summary>
    public IReadOnlyList<int> BarHeights() =>
        string.IsNullOrEmpty(BarSchedule)
            ? []
            : BarSchedule.Split(',').Select(x => int.Parse(x, System.Globalization.CultureInfo.InvariantCulture)).ToList();

    public string? HeadReferee { get; private set; }

    public string? Secretary { get; private set; }

    public string? Remarks { get; private set; }

    /// <summary>The athlete whose false start was recorded for the heat.</summary>
    public Guid? FalseStartWarningHeatAthleteId { get; private set; }

    /// <summary>When the call room of the heat was opened.</summary>
    public DateTimeOffset? CallRoomOpenedAt { get; private set; }

    /// <summary>When the call room of the heat was closed.</summary>
    public DateTimeOffset? CallRoomClosedAt { get; private set; }

    /// <summary>Is the call room of the heat open?</summary>
    public bool CallRoomOpen => CallRoomOpenedAt.HasValue && !CallRoomClosedAt.HasValue;

    /// <summary>When the running clock for a throw or a jump attempt was started.</summary>
    public DateTimeOffset? AttemptClockStartedAt { get; private set; }

    /// <summary>The time allowed for the attempt, in seconds.</summary>
    public int? AttemptClockSeconds { get; private set; }

    /// <summary>The athlete the clock is running for.</summary>
    public Guid? AttemptClockHeatAthleteId { get; private set; }

    /// <summary>
    /// Starts the running clock for an attempt.
    /// </summary>
    public void StartAttemptClock(DateTimeOffset now, int seconds, Guid heatAthleteId)
    {
        // A clock started while one runs replaces it, along with its athlete.
        if (Status != HeatStatus.InProgress)
        {
            throw new DomainException("The heat is not in progress.");
        }

        if (seconds is < 10 or > 600)
        {
            throw new DomainException("The time for an attempt is 10 seconds to 10 minutes.");
        }

        AttemptClockStartedAt = now;
        AttemptClockSeconds = seconds;
        AttemptClockHeatAthleteId = heatAthleteId;
    }

    /// <summary>
    /// Stops the clock: the attempt is made, or the start is moved on.
    /// </summary>
    public void StopAttemptClock()
    {
        // No state check: it also runs when no clock is going and just leaves the three values
        // null.
        AttemptClockStartedAt = null;
        AttemptClockSeconds = null;
        AttemptClockHeatAthleteId = null;
    }

    /// <summary>
    /// Opens the call room of the heat.
    /// </summary>
    public void OpenCallRoom(DateTimeOffset now)
    {
        if (CallRoomOpenedAt.HasValue)
        {
            // This also returns when the room was closed: it stays closed, and only ReopenCallRoom
            // opens it again.
            return; // the clock runs from the first time
        }

        // Every state from Start onwards. Reopen brings a closed heat back to InProgress, so it
        // stays blocked.
        if (Status is HeatStatus.InProgress or HeatStatus.ReadyToClose or HeatStatus.Closed)
        {
            throw new DomainException("The heat has started: its call room cannot be opened.");
        }

        CallRoomOpenedAt = now;
    }

    /// <summary>
    /// Closes the call room of the heat.
    /// </summary>
    public void CloseCallRoom(DateTimeOffset now)
    {
        // Open means opened and not yet closed. Closing twice throws, and closing an unopened room
        // throws too.
        if (!CallRoomOpen)
        {
            throw new DomainException("The call room of the heat is not open.");
        }

        CallRoomClosedAt = now;
    }

    /// <summary>
    /// Opens the call room again, as long as the heat has not started.
    /// </summary>
    public void ReopenCallRoom()
    {
        // Only the close time is cleared, so CallRoomOpenedAt keeps the first opening.
        if (CallRoomClosedAt is null)
        {
            throw new DomainException("The call room of the heat is not closed.");
        }

        if (Status is HeatStatus.InProgress or HeatStatus.ReadyToClose or HeatStatus.Closed)
        {
            throw new DomainException("The heat has started: its call room cannot be opened again.");
        }

        CallRoomClosedAt = null;
    }

    private Heat()
    {
    }

    public Heat(Guid id, Guid roundId, int number)
    {
        if (number <= 0)
        {
            throw new DomainException("Heat number must be greater than zero.");
        }

        Id = id;
        RoundId = roundId;
        Number = number;
        // A new heat has no athletes, and its results count as Live until it is closed.
        Status = HeatStatus.NoAthletes;
        ResultStatus = ResultStatus.Live;
    }

    /// <summary>
    /// Writes down the wind, the hand timing and the officials of the heat.
    /// </summary>
    public void SetSettings(decimal? wind, bool handTimed, string? headReferee, string? secretary)
    {
        static string? Name(string? text)
        {
            var value = string.IsNullOrWhiteSpace(text) ? null : text.Trim();
            // Blank becomes null. More than 100 characters after trimming throws.
            return value is null or { Length: <= 100 } ? value : throw new DomainException("A name is at most 100 characters.");
        }

        if (wind is { } w && Math.Abs(w) > 99.9m)
        {
            throw new DomainException("The wind must be between -99.9 and 99.9 m/s.");
        }

        // The officials can still be changed on a closed heat; only wind and hand timing are
        // locked there. The wind is compared as it is stored, rounded.
        if (Status == HeatStatus.Closed && (WindReading.Round(wind) != Wind || handTimed != HandTimed))
        {
            throw new DomainException("The heat is closed: wind and hand timing cannot be changed.");
        }

        Wind = WindReading.Round(wind);
        HandTimed = handTimed;
        HeadReferee = Name(headReferee);
        Secretary = Name(secretary);
    }

    /// <summary>
    /// Marks the heat as ready to run.
    /// </summary>
    public void MarkReady(int athleteCount)
    {
        if (athleteCount <= 0)
        {
            throw new DomainException("Heat cannot be marked ready without athletes.");
        }

        // Only from NoAthletes; SyncReadiness is the way back and forth between the two states
        // before the start.
        if (Status != HeatStatus.NoAthletes)
        {
            throw new DomainException($"Heat cannot be marked ready from state {Status}.");
        }

        Status = HeatStatus.Ready;
    }

    /// <summary>
    /// Records a warning of a false start if none is on record, for a heat being run.
    /// </summary>
    public bool WarnFalseStart(Guid heatAthleteId)
    {
        if (Status != HeatStatus.InProgress)
        {
            throw new DomainException("A false start can only be recorded while the heat is being run.");
        }

        // Only the first warning is kept. A later one is not recorded, and the false return tells
        // the caller so.
        if (FalseStartWarningHeatAthleteId is not null)
        {
            return false;
        }

        FalseStartWarningHeatAthleteId = heatAthleteId;
        return true;
    }

    public void SyncReadiness(int athleteCount)
    {
        if (Status is not (HeatStatus.NoAthletes or HeatStatus.Ready))
        {
            throw new DomainException("The heat has already started; its athletes cannot be changed.");
        }

        // Dropping to zero athletes sends a ready heat back to NoAthletes.
        Status = athleteCount > 0 ? HeatStatus.Ready : HeatStatus.NoAthletes;
    }

    public void MarkResultsChecked()
    {
        if (Status != HeatStatus.Closed || ResultStatus != ResultStatus.Unofficial)
        {
            throw new DomainException("Only unofficial results of a closed heat can be marked checked.");
        }

        ResultStatus = ResultStatus.Checked;
    }

    public void MarkResultsOfficial()
    {
        // Checked is only reached while the heat is closed, and Reopen resets it to Live, so
        // official results always belong to a closed heat.
        if (ResultStatus != ResultStatus.Checked)
        {
            throw new DomainException("Only checked results can be marked official.");
        }

        ResultStatus = ResultStatus.Official;
    }

    public void Start(DateTimeOffset now)
    {
        if (Status != HeatStatus.Ready)
        {
            throw new DomainException("Heat is not ready.");
        }

        Status = HeatStatus.InProgress;
        ActualStart = now;
    }

    public void MarkReadyToClose()
    {
        if (Status != HeatStatus.InProgress)
        {
            throw new DomainException("Only an active heat can be marked ready to close.");
        }

        Status = HeatStatus.ReadyToClose;
    }

    /// <summary>
    /// Writes down remarks about the heat.
    /// </summary>
    public void SetRemarks(string? text)
    {
        var value = string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        if (value is { Length: > 1000 })
        {
            throw new DomainException("The remarks are at most 1000 characters.");
        }

        Remarks = value;
    }

    /// <summary>Opens a closed heat again.</summary>
    public void Reopen()
    {
        if (Status != HeatStatus.Closed)
        {
            throw new DomainException("Only a closed heat can be opened again.");
        }

        // ActualStart, the false start warning and the call room times are left as they were.
        Status = HeatStatus.InProgress;
        ResultStatus = ResultStatus.Live;
        ActualFinish = null;
    }

    public void Close(DateTimeOffset now)
    {
        // The order is InProgress, ReadyToClose, Closed; an in-progress heat cannot be closed
        // directly.
        if (Status != HeatStatus.ReadyToClose)
        {
            throw new DomainException("Heat is not ready to close.");
        }

        Status = HeatStatus.Closed;
        ResultStatus = ResultStatus.Unofficial;
        ActualFinish = now;
    }
}
