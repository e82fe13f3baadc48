namespace EvnoVik.Domain.Results.Teams;

/// <summary>The ranking function of a team match.</summary>
public enum TeamRankingType
{
    /// <summary>Rank by the entrants' places in the event.</summary>
    ByPlace = 1,

    /// <summary>Rank by the entrants' own result.</summary>
    ByResult = 2,

    /// <summary>Rank by combined-event points.</summary>
    ByCombinedPoints = 3
}
