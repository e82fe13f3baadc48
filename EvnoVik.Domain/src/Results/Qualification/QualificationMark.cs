/*
 * Lists how an athlete advanced to the next round and maps each way to its short result code.
 */
namespace EvnoVik.Domain.Results.Qualification;

/// <summary>How an athlete's advancement to the next round was decided.</summary>
public enum QualificationMark
{
    None,
    Place,
    TimeOrRank,
    Referee,
    Jury,
    Draw
}

public static class QualificationMarkExtensions
{
    /// <summary>
    /// None and any unlisted value give an empty string, so only advancing athletes get a code.
    /// </summary>
    public static string ToText(this QualificationMark mark) => mark switch
    {
        QualificationMark.Place => "Q",
        QualificationMark.TimeOrRank => "q",
        QualificationMark.Referee => "qR",
        QualificationMark.Jury => "qJ",
        QualificationMark.Draw => "qD",
        _ => string.Empty
    };
}
