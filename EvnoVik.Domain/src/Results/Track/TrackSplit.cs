/*
 * Records an athlete's elapsed time at an intermediate distance. The constructor and Change run
 * the same range check, so a stored time is always above zero and at most
 * TimeSpan.MillisecondsPerDay, which is 86,400,000 ms.
 */
using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Results.Track;

public sealed class TrackSplit : Entity
{
    public Guid HeatAthleteId
    {
        get;
        private set;
    }

    public int DistanceMetres
    {
        get;
        private set;
    }

    public long TimeMilliseconds
    {
        get;
        private set;
    }

    private TrackSplit()
    {
    }

    public TrackSplit(Guid id, Guid heatAthleteId, int distanceMetres, long timeMilliseconds)
    {
        Id = id;
        HeatAthleteId = heatAthleteId;
        DistanceMetres = distanceMetres;
        Change(timeMilliseconds);
    }

    public void Change(long timeMilliseconds)
    {
        if (timeMilliseconds <= 0 || timeMilliseconds > TimeSpan.MillisecondsPerDay)
        {
            throw new DomainException("A split time is more than zero and less than a day.");
        }

        TimeMilliseconds = timeMilliseconds;
    }
}
