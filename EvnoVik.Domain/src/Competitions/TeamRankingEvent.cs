/*
 * Pairs a team ranking with a competition event and a position; the public constructor sets all
 * three, and nothing here changes them afterwards.
 */
using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Competitions;

/// <summary>
/// An event whose places count towards a <see cref="TeamRanking"/>.
/// </summary>
public sealed class TeamRankingEvent : Entity
{
    public Guid TeamRankingId { get; private set; }
    public Guid CompetitionEventId { get; private set; }
    /// <summary>
    /// Taken as given, with no range or duplicate check.
    /// </summary>
    public int Position { get; private set; }

    private TeamRankingEvent() { }

    public TeamRankingEvent(Guid id, Guid teamRankingId, Guid competitionEventId, int position)
    {
        Id = id;
        TeamRankingId = teamRankingId;
        CompetitionEventId = competitionEventId;
        Position = position;
    }
}
