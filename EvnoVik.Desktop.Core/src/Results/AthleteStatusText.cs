using EvnoVik.Desktop.Core.Api;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// The short marks written against an athlete in a result list - r for a retirement, Q/q/qR/qJ/qD for
/// a qualification, VA for out of competition.
/// </summary>
public static class AthleteStatusText
{
    public static string Label(ParticipationStatus status) => status switch
    {
        ParticipationStatus.Active => string.Empty,
        ParticipationStatus.Retired => "r",
        _ => status.ToString().ToUpperInvariant(),
    };

    public static string Qualification(QualificationMark mark) => mark switch
    {
        QualificationMark.Place => "Q",
        QualificationMark.TimeOrRank => "q",
        QualificationMark.Referee => "qR",
        QualificationMark.Jury => "qJ",
        QualificationMark.Draw => "qD",
        _ => string.Empty,
    };

    /// <summary>One athlete's marks, joined for the result list: the status with its reason,
    /// any extra mark, "VA" for out of competition and the qualification mark - each only
    /// where it is there.</summary>
    public static string For(
        ParticipationStatus status,
        string? reason,
        bool outOfCompetition,
        string? extra = null,
        QualificationMark qualification = QualificationMark.None)
    {
        // The order is fixed: status with its reason, extra, VA, then qualification. For example,
        // Retired with reason "163.3" and Place gives "r 163.3 Q". A reason is dropped when the
        // status has no mark, as with Active.
        var parts = new List<string>();
        var left = Label(status);
        if (left.Length > 0)
        {
            parts.Add(string.IsNullOrWhiteSpace(reason) ? left : left + " " + reason.Trim());
        }
        if (!string.IsNullOrEmpty(extra)) parts.Add(extra);
        if (outOfCompetition) parts.Add("VA");
        var q = Qualification(qualification);
        if (q is { Length: > 0 }) parts.Add(q);
        return string.Join(" ", parts);
    }
}
