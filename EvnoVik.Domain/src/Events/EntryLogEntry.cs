using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Events;

/// <summary>
/// What happened to a competition's entries, who did it, and when.
/// </summary>
public sealed class EntryLogEntry : Entity
{
    public Guid CompetitionId { get; private set; }
    public Guid CompetitionEventId { get; private set; }
    public Guid AthleteId { get; private set; }
    /// <summary>
    /// A null ClubId means the entry has no club.
    /// </summary>
    public Guid? ClubId { get; private set; }
    public EntryLogAction Action { get; private set; }
    public string UserName { get; private set; } = string.Empty;
    public DateTimeOffset At { get; private set; }

    private EntryLogEntry()
    {
    }

    public EntryLogEntry(
        Guid id,
        Guid competitionId,
        Guid competitionEventId,
        Guid athleteId,
        Guid? clubId,
        EntryLogAction action,
        string userName,
        DateTimeOffset at)
    {
        Id = id;
        CompetitionId = competitionId;
        CompetitionEventId = competitionEventId;
        AthleteId = athleteId;
        ClubId = clubId;
        Action = action;
        // The user name is cut to its first 100 characters. A shorter name is stored as given.
        UserName = userName.Length > 100 ? userName[..100] : userName;
        At = at;
    }

    /// <summary>
    /// A late substitution: the entry passes to another athlete.
    /// </summary>
    public void MoveToAthlete(Guid athleteId) => AthleteId = athleteId;
}
