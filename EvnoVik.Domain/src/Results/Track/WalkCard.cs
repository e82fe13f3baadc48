/*
 * Records one judge's card against a heat athlete in a walk race, with its reason and the time it
 * was given. The constructor accepts only judge numbers 1 to 9 and a reason equal to one of the
 * two WalkRules symbols, so a card outside those values is never created through it.
 */
using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Results.Track;

public sealed class WalkCard : Entity
{
    public Guid HeatAthleteId
    {
        get;
        private set;
    }

    public int Judge
    {
        get;
        private set;
    }

    public string Reason
    {
        get;
        private set;
    }
        = string.Empty;

    public DateTimeOffset GivenAt
    {
        get;
        private set;
    }

    private WalkCard()
    {
    }

    public WalkCard(Guid id, Guid heatAthleteId, int judge, string reason, DateTimeOffset givenAt)
    {
        if (judge is < 1 or > 9)
        {
            throw new DomainException("The judge's number is from 1 to 9.");
        }

        if (reason is not (WalkRules.LossOfContact or WalkRules.BentKnee))
        {
            throw new DomainException("The reason is ~ (loss of contact) or < (bent knee).");
        }

        Id = id;
        HeatAthleteId = heatAthleteId;
        Judge = judge;
        Reason = reason;
        GivenAt = givenAt;
    }
}
