/*
 * Records an athlete's request to have an implement checked and the judges' decision on it. The
 * constructor opens the record as Submitted and stamps the submission time; Decide then sets the
 * status, measured weight, note, judge and check time. Decide does not look at the current status,
 * so a decision can be made again or changed.
 */
using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Competitions;

/// <summary>
/// The athlete's query about an implement (EKJL §15.4, 5.7.3) — "Implementide
/// küsimine / kontrollimine" (7.4.1). The judges answer in the call room.
/// </summary>
public sealed class ImplementCheck : Entity
{
    public Guid CompetitionId { get; private set; }
    public Guid CompetitionAthleteId { get; private set; }
    public Guid? CompetitionEventId { get; private set; }
    public int Tag { get; private set; }
    public string Kind { get; private set; } = string.Empty;
    public string Description { get; private set; } = string.Empty;
    /// <summary>The weight read off the implement, in grams; empty when only the object was checked.</summary>
    public int? WeightGrams { get; private set; }
    public ImplementStatus Status { get; private set; }
    public string? Note { get; private set; }
    public string? CheckedBy { get; private set; }
    public DateTimeOffset SubmittedAt { get; private set; }
    public DateTimeOffset? CheckedAt { get; private set; }

    private ImplementCheck() { }

    public ImplementCheck(Guid id, Guid competitionId, Guid competitionAthleteId,
        Guid? competitionEventId, int tag, string kind, string description, DateTimeOffset now)
    {
        // Only the kind is required; a null description is stored as an empty string.
        if (string.IsNullOrWhiteSpace(kind))
            throw new DomainException("Say what the implement is (shot, discus, hammer, javelin).");
        Id = id;
        CompetitionId = competitionId;
        CompetitionAthleteId = competitionAthleteId;
        CompetitionEventId = competitionEventId;
        Tag = tag;
        Kind = kind.Trim();
        Description = (description ?? string.Empty).Trim();
        Status = ImplementStatus.Submitted;
        SubmittedAt = now;
    }

    /// <summary>The judges' answer, in the call room (6.6.2, rule 39 item 4).</summary>
    public void Decide(ImplementStatus status, int? weightGrams, string? note, string? judge,
        DateTimeOffset now)
    {
        // A null weight passes. A given weight must be 1 to 20,000 grams, so 7260 for a 7,26 kg
        // shot is accepted and 0 is not.
        if (weightGrams is < 1 or > 20_000)
            throw new DomainException("The weight is in grams, for example 800 or 7260.");
        // Only a rejection needs a reason; for other statuses a blank note is stored as null.
        if (status == ImplementStatus.Rejected && string.IsNullOrWhiteSpace(note))
            throw new DomainException("Say why the implement is rejected.");
        Status = status;
        WeightGrams = weightGrams;
        Note = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
        CheckedBy = string.IsNullOrWhiteSpace(judge) ? null : judge.Trim();
        // Setting the status back to Submitted clears the check time, so a filled CheckedAt marks
        // a decision that stands.
        CheckedAt = status == ImplementStatus.Submitted ? null : now;
    }
}
