using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Athletes;

/// <summary>
/// An athlete's entry into one competition.
/// </summary>
public sealed class CompetitionAthlete : Entity
{
    public Guid CompetitionId { get; private set; }
    public Guid AthleteId { get; private set; }

    /// <summary>
    /// The competition's own number of the athlete.
    /// </summary>
    public string? Bib { get; private set; }

    /// <summary>
    /// The entry's own club, where it differs from the athlete's.
    /// </summary>
    public Guid? ClubId { get; private set; }

    /// <summary>Whether the operator chose the club by hand.</summary>
    public bool ClubIsManual { get; private set; }
    public ParticipationStatus Status { get; private set; }

    /// <summary>
    /// Yellow cards - two exclude the athlete from the competition.
    /// </summary>
    public int YellowCards { get; private set; }
    public string? YellowCardNote { get; private set; }

    /// <summary>The red card - an immediate exclusion.</summary>
    public bool RedCard { get; private set; }

    /// <summary>The heat in which the exclusion took effect.</summary>
    public Guid? ExcludedInHeatId { get; private set; }

    /// <summary>
    /// Two yellow cards or one red card exclude the athlete.
    /// </summary>
    public bool IsExcluded => YellowCards >= 2 || RedCard;

    private CompetitionAthlete() { }

    public CompetitionAthlete(Guid id, Guid competitionId, Guid athleteId, string? bib)
    {
        Id = id;
        CompetitionId = competitionId;
        AthleteId = athleteId;
        // Unlike SetBib, a whitespace-only bib here becomes an empty string rather than null.
        Bib = bib?.Trim();
        Status = ParticipationStatus.Active;
    }

    /// <summary>
    /// The note is checked before the card is counted, so an over-long note throws and adds no
    /// card.
    /// </summary>
    public void AddYellowCard(string? note, Guid? heatId = null)
    {
        var wasExcluded = IsExcluded;
        AddNote(note);
        YellowCards++;
        // Only the card that causes the exclusion records the heat. A third yellow card leaves it
        // as it was.
        if (!wasExcluded && IsExcluded)
            ExcludedInHeatId = heatId;
    }

    public void GiveRedCard(string? note, Guid? heatId = null)
    {
        var wasExcluded = IsExcluded;
        AddNote(note);
        RedCard = true;
        // A red card given after two yellow cards keeps the heat of the earlier exclusion.
        if (!wasExcluded)
            ExcludedInHeatId = heatId;
    }

    /// <summary>
    /// Notes of yellow and red cards go into YellowCardNote, joined by "; ". For example, "late"
    /// then "lane" gives "late; lane". One note may be at most 200 characters and the joined text
    /// at most 500.
    /// </summary>
    private void AddNote(string? note)
    {
        var value = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
        if (value is not null && value.Length > 200)
            throw new DomainException("The note of a yellow card is at most 200 characters.");
        var combined = string.Join("; ", new[] { YellowCardNote, value }.Where(x => !string.IsNullOrEmpty(x)));
        if (combined.Length > 500)
            throw new DomainException("The notes of the yellow cards are too long.");
        YellowCardNote = combined.Length == 0 ? null : combined;
    }

    /// <summary>Removes cards given in error.</summary>
    public void ClearYellowCards()
    {
        // This also takes away the red card and the exclusion heat.
        YellowCards = 0;
        YellowCardNote = null;
        RedCard = false;
        ExcludedInHeatId = null;
    }

    public void SetBib(string? bib) => Bib = string.IsNullOrWhiteSpace(bib) ? null : bib.Trim();

    /// <summary>
    /// Null clears the entry's club. The manual flag defaults to false.
    /// </summary>
    public void AssignClub(Guid? clubId, bool manual = false)
    {
        ClubId = clubId;
        ClubIsManual = manual;
    }

    /// <summary>Moves the entry to another athlete.</summary>
    public void MoveToAthlete(Guid athleteId) => AthleteId = athleteId;
}
