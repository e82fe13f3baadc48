using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Common;
using EvnoVik.Domain.Events;

namespace EvnoVik.Domain.Records;

/// <summary>A record a mark can be compared against — its kind (NR, CR, MR ...), event, sex,
/// age group and mark.</summary>
public sealed class AthleticsRecord : Entity
{
    /// <summary>The longest a kind may be.</summary>
    public const int KindMaxLength = 12;

    private AthleticsRecord() { }

    public AthleticsRecord(Guid id, string kind, string eventCode, Sex sex, bool indoor, string? ageClass,
        string mark, long value, string? holder, DateOnly? date, string? place, Guid? competitionId)
    {
        // The length is counted after trimming, so "  NR  " is accepted as two letters.
        if (string.IsNullOrWhiteSpace(kind) || kind.Trim().Length > KindMaxLength)
            throw new DomainException($"The kind of record (NR, CR, MR ...) is 1 to {KindMaxLength} letters.");
        if (string.IsNullOrWhiteSpace(eventCode)) throw new DomainException("The record needs the event (its code, e.g. 100 or LJ).");
        // Value must be positive. The same mark can be written differently, but Value alone
        // decides comparisons.
        if (string.IsNullOrWhiteSpace(mark) || value <= 0) throw new DomainException("The record needs its mark, e.g. 10.11 or 8.05.");
        Id = id;
        Kind = kind.Trim();
        EventCode = eventCode.Trim();
        Sex = sex;
        Indoor = indoor;
        AgeClass = AgeClasses.Normalize(ageClass);
        Mark = mark.Trim();
        Value = value;
        // A blank holder or place is stored as null, not as an empty string.
        Holder = string.IsNullOrWhiteSpace(holder) ? null : holder.Trim();
        Date = date;
        Place = string.IsNullOrWhiteSpace(place) ? null : place.Trim();
        CompetitionId = competitionId;
    }

    /// <summary>The kind when the mark betters the record, the kind with an = sign when it
    /// equals it. Returns null when the mark is no better.</summary>
    public string? MarkFor(long value, bool smallerIsBetter)
    {
        // Equality is tested first, so an equal mark gives "=" plus the kind (e.g. "=NR")
        // whichever way is better.
        if (value == Value) return "=" + Kind;
        // Only the value is compared here. Event, sex, indoor and age group are not checked by
        // this method.
        var better = smallerIsBetter ? value < Value : value > Value;
        return better ? Kind : null;
    }

    public string Kind { get; private set; } = string.Empty;
    public string EventCode { get; private set; } = string.Empty;
    public Sex Sex { get; private set; }

    /// <summary>Whether it is an indoor record.</summary>
    public bool Indoor { get; private set; }

    /// <summary>The age group of the record (U20 or U18), null for the senior record.</summary>
    public string? AgeClass { get; private set; }

    /// <summary>The mark as written ("10.11"); <see cref="Value"/> is what the comparison is
    /// made of.</summary>
    public string Mark { get; private set; } = string.Empty;

    /// <summary>The mark as a number, for comparison.</summary>
    public long Value { get; private set; }

    public string? Holder { get; private set; }
    public DateOnly? Date { get; private set; }
    public string? Place { get; private set; }

    /// <summary>The competition the record was set at, when there is one.</summary>
    public Guid? CompetitionId { get; private set; }
}
