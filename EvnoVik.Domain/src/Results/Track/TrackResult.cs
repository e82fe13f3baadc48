/*
 * Holds one athlete's timed track result: the displayed time in milliseconds, an optional raw time
 * in microseconds, finish order, wind and source. The constructor rejects non-positive times and
 * finish orders. Both the constructor and SetWind pass wind through WindReading.Round, so stored
 * wind is always rounded.
 */
using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Results.Track;

public sealed class TrackResult : Entity
{
    public Guid HeatAthleteId
    {
        get;
        private set;
    }

    public long DisplayTimeMilliseconds
    {
        get;
        private set;
    }

    public long? RawTimeMicroseconds
    {
        get;
        private set;
    }

    public int? FinishOrder
    {
        get;
        private set;
    }

    public decimal? Wind
    {
        get;
        private set;
    }

    public ResultSource Source
    {
        get;
        private set;
    }

    private TrackResult()
    {
    }

    public TrackResult(
        Guid id,
        Guid heatAthleteId,
        long displayTimeMilliseconds,
        long? rawTimeMicroseconds,
        int? finishOrder,
        decimal? wind,
        ResultSource source)
    {
        if (displayTimeMilliseconds <= 0)
        {
            throw new DomainException("Track result must be greater than zero.");
        }

        // A null finish order is allowed, and only a present value of zero or less is rejected.
        if (finishOrder is <= 0)
        {
            throw new DomainException("Finish order must be greater than zero.");
        }

        Id = id;
        HeatAthleteId = heatAthleteId;
        DisplayTimeMilliseconds = displayTimeMilliseconds;
        RawTimeMicroseconds = rawTimeMicroseconds;
        FinishOrder = finishOrder;
        Wind = WindReading.Round(wind);
        Source = source;
    }

    public void SetWind(decimal? wind)
    {
        Wind = WindReading.Round(wind);
    }
}
