using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Events;

public sealed class LaneAssignmentService
{
    /// <summary>
    /// Entries take lanes 1, 2, 3… in list order: five entries on evnovik use lanes 1–5. More
    /// entries than lanes throw rather than spill into another heat.
    /// </summary>
    public IReadOnlyList<LaneAssignment> AssignSequential(IReadOnlyList<Guid> eventEntryIds, int laneCount)
    {
        if (eventEntryIds.Count == 0)
        {
            throw new ArgumentException("At least one event entry is required.", nameof(eventEntryIds));
        }

        if (laneCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(laneCount));
        }

        if (eventEntryIds.Count > laneCount)
        {
            throw new ArgumentException("Number of entries cannot exceed lane count.", nameof(eventEntryIds));
        }

        var assignments = new List<LaneAssignment>();
        for (var i = 0; i < eventEntryIds.Count; i++)
        {
            assignments.Add(new LaneAssignment(eventEntryIds[i], i + 1));
        }

        return assignments;
    }
}

public sealed record LaneAssignment(Guid EventEntryId, int Lane);
