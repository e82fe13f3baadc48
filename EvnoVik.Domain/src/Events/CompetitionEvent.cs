using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Common;
using EvnoVik.Domain.Results.Combined;
using EvnoVik.Domain.Results.Field;

namespace EvnoVik.Domain.Events;

/// <summary>
/// An event as held in a competition, with its schedule, attempt rules, points formula and splits.
/// </summary>
public sealed class CompetitionEvent : Entity
{
    public Guid CompetitionId { get; private set; }
    public Guid EventDefinitionId { get; private set; }
    public Sex Sex { get; private set; }
    public string AgeClass { get; private set; } = null!;
    public int LaneCount { get; private set; }
    public string Name { get; private set; } = string.Empty;
    public string? ExternalId { get; private set; }

    /// <summary>The event this one is a part of, such as a combined event.</summary>
    public Guid? ParentEventId { get; private set; }

    public DateOnly? ScheduledDate { get; private set; }
    public TimeOnly? ScheduledTime { get; private set; }

    /// <summary>Whether the wind is measured, overriding the discipline's own rule; null keeps the rule.</summary>
    public bool? WindOverride { get; private set; }

    /// <summary>This event's place in its parent's programme — the first event has position 1.</summary>
    public int? PartPosition { get; private set; }

    /// <summary>The constants of the points formula. Set on a combined event or one of its parts.</summary>
    public double? ScoreA { get; private set; }
    public double? ScoreB { get; private set; }
    public double? ScoreC { get; private set; }

    /// <summary>The unit factor of the points formula.</summary>
    public int? ScoreUnitFactor { get; private set; }

    /// <summary>The points formula, when all three of its constants are set.</summary>
    public ScoreFormula? Formula => ScoreA is { } a && ScoreB is { } b && ScoreC is { } c
        ? new ScoreFormula(a, b, c, ScoreUnitFactor.GetValueOrDefault())
        : null;

    private CompetitionEvent()
    {
    }

    public CompetitionEvent(
        Guid id,
        Guid competitionId,
        Guid eventDefinitionId,
        string name,
        Sex sex,
        int laneCount)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new DomainException("Competition event name is required.");
        }

        if (laneCount <= 0)
        {
            throw new DomainException("Lane count must be greater than zero.");
        }

        Id = id;
        CompetitionId = competitionId;
        EventDefinitionId = eventDefinitionId;
        // The name is stored trimmed, here and in Rename.
        Name = name.Trim();
        Sex = sex;
        LaneCount = laneCount;
    }

    public void SetExternalId(string? externalId) =>
        ExternalId = string.IsNullOrWhiteSpace(externalId) ? null : externalId.Trim();

    public void SetParent(Guid? parentEventId)
    {
        // Only the event itself is refused as its parent.
        if (parentEventId == Id)
        {
            throw new DomainException("An event cannot be a part of itself.");
        }

        ParentEventId = parentEventId;
    }

    public void SetScoring(int? position, ScoreFormula? formula)
    {
        // A null position is allowed and clears the position.
        if (position is <= 0)
        {
            throw new DomainException("The part's position must be greater than zero.");
        }

        // The formula is validated before anything is assigned, so a failing formula changes
        // nothing. A null formula clears all four constants.
        formula?.Validate();
        PartPosition = position;
        ScoreA = formula?.Scale;
        ScoreB = formula?.Threshold;
        ScoreC = formula?.Exponent;
        ScoreUnitFactor = formula?.UnitFactor;
    }

    public void Rename(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new DomainException("Competition event name is required.");
        }

        Name = name.Trim();
    }

    /// <summary>When the event is (or was) held — without a date there is no time.</summary>
    public void Schedule(DateOnly? date, TimeOnly? time)
    {
        ScheduledDate = date;
        // When there is no date, any time given is dropped.
        ScheduledTime = date is null ? null : time;
    }

    /// <summary>Force the wind on or off — or set it back to the discipline's own rule.</summary>
    public void SetWindOverride(bool? measured) => WindOverride = measured;

    public int? NumberOfAttempts { get; private set; }
    public int? NumberOfQualified { get; private set; }
    public bool Regroup { get; private set; }
    public int? RegroupAfter { get; private set; }
    public bool RegroupBeforeLast { get; private set; }

    /// <summary>
    /// The rules are rebuilt from the stored fields on each read.
    /// </summary>
    public AttemptRules AttemptRules =>
        new(NumberOfAttempts, NumberOfQualified, Regroup, RegroupAfter, RegroupBeforeLast);

    public void SetAttemptRules(AttemptRules rules)
    {
        // The rules are validated first, so invalid rules leave the event as it was.
        rules.Validate();

        NumberOfAttempts = rules.NumberOfAttempts;
        NumberOfQualified = rules.NumberOfQualified;
        Regroup = rules.Regroup;
        RegroupAfter = rules.RegroupAfter;
        RegroupBeforeLast = rules.RegroupBeforeLast;
    }

    /// <summary>When the organiser last awarded the event — null until then.</summary>
    public DateTimeOffset? AwardedAt { get; private set; }

    /// <summary>
    /// Passing null clears the award.
    /// </summary>
    public void MarkAwarded(DateTimeOffset? at) => AwardedAt = at;

    /// <summary>The distances in metres at which splits are taken, separated by spaces.</summary>
    public string? SplitDistances { get; private set; }
    /// <summary>
    /// Only SetSplits writes SplitDistances, as whole numbers separated by single spaces, such as
    /// "200 400 600".
    /// </summary>
    public IReadOnlyList<int> Splits =>
        string.IsNullOrWhiteSpace(SplitDistances)
            ? []
            : [.. SplitDistances.Split(' ').Select(int.Parse)];

    public void SetSplits(IReadOnlyCollection<int> metres)
    {
        // Every distance is checked before anything is stored. The range from 50 to 100000 is
        // inclusive.
        if (metres.Any(m => m is < 50 or > 100000))
        {
            throw new DomainException("A split is taken at 50 m to 100 km.");
        }

        // Duplicates are dropped and the distances sorted, so {400, 200, 400} gives "200 400". An
        // empty set stores null.
        SplitDistances = metres.Count == 0 ? null : string.Join(' ', metres.Distinct().Order());
    }

    /// <summary>
    /// Normalize gives null for a blank or combined-event class, so AgeClass can hold null.
    /// </summary>
    public void SetAgeClass(string? ageClass) => AgeClass = AgeClasses.Normalize(ageClass)!;

    public void SetLaneCount(int laneCount)
    {
        if (laneCount <= 0)
        {
            throw new DomainException("Lane count must be greater than zero.");
        }

        LaneCount = laneCount;
    }
}
