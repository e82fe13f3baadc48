using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Events;

/// <summary>
/// An athlete's entry in an event: "athlete X will take part in 100 m W60", with their
/// performances. The number that they take is given on the registration, not here.
/// </summary>
public sealed class EventEntry : Entity
{
    public Guid CompetitionEventId { get; private set; }

    public Guid CompetitionAthleteId { get; private set; }

    /// <summary>The personal best brought into the competition.</summary>
    public string? PB { get; private set; }

    /// <summary>The performance in this season.</summary>
    public string? SB { get; private set; }

    /// <summary>The qualifying performance.</summary>
    public string? QP { get; private set; }

    /// <summary>Is the entry still in effect, or did the athlete pull out?</summary>
    public EntryStatus Status { get; private set; }

    private EventEntry()
    {
    }

    /// <summary>
    /// An entry always starts Active. The performances are stored as given here, without the
    /// trimming UpdatePerformances does.
    /// </summary>
    public EventEntry(
        Guid id,
        Guid competitionEventId,
        Guid competitionAthleteId,
        string? pb = null,
        string? sb = null,
        string? qp = null)
    {
        Id = id;
        CompetitionEventId = competitionEventId;
        CompetitionAthleteId = competitionAthleteId;
        PB = pb;
        SB = sb;
        QP = qp;
        Status = EntryStatus.Active;
    }

    /// <summary>
    /// Moves the entry to an athlete who was given a different number.
    /// </summary>
    public void MoveToRegistration(Guid competitionAthleteId) => CompetitionAthleteId = competitionAthleteId;

    /// <summary>
    /// Returns false when nothing differs after cleaning. " 10.52 " against a stored "10.52" is no
    /// change, and so is an empty string against null.
    /// </summary>
    public bool UpdatePerformances(string? pb, string? sb, string? qp)
    {
        pb = Clean(pb);
        sb = Clean(sb);
        qp = Clean(qp);

        if (PB == pb && SB == sb && QP == qp)
        {
            return false;
        }

        PB = pb;
        SB = sb;
        QP = qp;
        return true;
    }

    /// <summary>
    /// Blank and null both become null, so the comparison in UpdatePerformances treats them as
    /// equal.
    /// </summary>
    private static string? Clean(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
