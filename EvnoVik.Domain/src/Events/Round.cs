/*
 * Holds one numbered round of a competition event with its name and type, its attempt rules, its
 * qualification rules and an optional start date and time. Both sets of rules are stored as
 * separate fields and read back as freshly built AttemptRules and QualificationRules values. The
 * matching setters validate the whole value first, so a rejected value leaves every field as it
 * was.
 */
using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Events;

public sealed class Round : Entity
{
    public Guid CompetitionEventId { get; private set; }
    public int Number { get; private set; }
    public RoundType Type { get; private set; }
    public string Name { get; private set; } = string.Empty;

    /// <summary>
    /// NumberOfAttempts through RegroupBeforeLast are written together, and only by
    /// SetAttemptRules.
    /// </summary>
    public int? NumberOfAttempts { get; private set; }

    public int? NumberOfQualified { get; private set; }

    public bool Regroup { get; private set; }

    public int? RegroupAfter { get; private set; }

    public bool RegroupBeforeLast { get; private set; }

    /// <summary>How many qualify by their rank in the heat, for the next one.</summary>
    public int QualifiedByRank { get; private set; }

    /// <summary>How many more qualify by the time they ran, after the ranks; 0 when there is none.</summary>
    public int QualifiedByTime { get; private set; }

    /// <summary>The mark to equal or better, in centimetres; null when there is no qualifying standard.</summary>
    public int? QualificationNormCentimetres { get; private set; }

    /// <summary>
    /// ScheduledTime is kept only alongside a date; Schedule clears it when the date is null.
    /// </summary>
    public DateOnly? ScheduledDate { get; private set; }
    public TimeOnly? ScheduledTime { get; private set; }

    public AttemptRules AttemptRules => new(NumberOfAttempts, NumberOfQualified, Regroup, RegroupAfter, RegroupBeforeLast);

    public void SetAttemptRules(AttemptRules rules)
    {
        rules.Validate();
        NumberOfAttempts   = rules.NumberOfAttempts;
        NumberOfQualified  = rules.NumberOfQualified;
        Regroup            = rules.Regroup;
        RegroupAfter       = rules.RegroupAfter;
        RegroupBeforeLast  = rules.RegroupBeforeLast;
    }

    /// <summary>
    /// Each read builds a new record, so changing the stored rules means passing a whole new value
    /// to SetQualificationRules.
    /// </summary>
    public QualificationRules QualificationRules => new(QualifiedByRank, QualifiedByTime, QualificationNormCentimetres);

    public void SetQualificationRules(QualificationRules rules)
    {
        rules.Validate();
        QualifiedByRank            = rules.QualifiedByRank;
        QualifiedByTime            = rules.QualifiedByTime;
        QualificationNormCentimetres = rules.NormCentimetres;
    }

    public void Schedule(DateOnly? date, TimeOnly? time)
    {
        ScheduledDate = date;
        ScheduledTime = date is null ? null : time;
    }

    /// <summary>Change the round's type and name.</summary>
    public void Redefine(RoundType type, string name)
    {
        // This is the same name rule as in the constructor: blank or whitespace-only names are
        // rejected and the stored name is trimmed.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new DomainException("Round name is required.");
        }

        Type = type;
        Name = name.Trim();
    }

    /// <summary>
    /// The parameterless constructor skips the number and name checks below.
    /// </summary>
    private Round() { }

    public Round(Guid id, Guid competitionEventId, int number, RoundType type, string name)
    {
        // Rounds are numbered from one; zero or negative numbers are rejected.
        if (number <= 0)
        {
            throw new DomainException("Round number must be greater than zero.");
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            throw new DomainException("Round name is required.");
        }

        Id = id;
        CompetitionEventId = competitionEventId;
        Number = number;
        Type = type;
        Name = name.Trim();
    }
}
