using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Events;

/// <summary>
/// One leg of a relay in a heat: who ran it. Legs are numbered from one: the first runner is the
/// first leg.
/// </summary>
public sealed class HeatTeamMember : Entity
{
    public Guid HeatAthleteId { get; private set; }
    public Guid AthleteId { get; private set; }

    /// <summary>1 for the first runner, 2 for the second, and so on — the order they ran.</summary>
    public int Position { get; private set; }

    private HeatTeamMember() { }

    public HeatTeamMember(Guid id, Guid heatAthleteId, Guid athleteId, int position)
    {
        // Legs start at 1. There is no upper bound, and a repeated leg for the same row is not
        // checked here.
        if (position < 1)
        {
            throw new DomainException("The leg of a relay starts from 1.");
        }

        Id = id;
        HeatAthleteId = heatAthleteId;
        AthleteId = athleteId;
        Position = position;
    }

    /// <summary>
    /// Record a different runner for this leg.
    /// </summary>
    public void MoveToAthlete(Guid athleteId)
    {
        // The leg's Position stays; only the runner changes.
        AthleteId = athleteId;
    }
}
