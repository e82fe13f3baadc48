namespace EvnoVik.Domain.Results.Qualification;

/// <summary>How an athlete's advancement to the next round was decided.</summary>
public enum QualificationMark
{
    /// <summary>
    /// None is zero, so a default mark reads as no qualification.
    /// </summary>
    None,
    Place,
    TimeOrRank,
    Referee,
    Jury,
    Draw
}
