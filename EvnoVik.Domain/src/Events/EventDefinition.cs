using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Events;

/// <summary>
/// A competition event — "100 m women", "4x400 m men", "High jump".
/// </summary>
public sealed class EventDefinition : Entity
{
    /// <summary>Measuring wind is allowed for a horizontal jump, or a track run of at
    /// most this distance.</summary>
    public const int WindDistanceLimitMetres = 200;

    /// <summary>
    /// Whitespace is trimmed off on every write, so "  HJ " is stored as "HJ".
    /// </summary>
    public string Code { get; private set; } = string.Empty;

    public string Name { get; private set; } = string.Empty;

    public DisciplineType DisciplineType { get; private set; }

    public int? DistanceMetres { get; private set; }

    public bool RequiresWind { get; private set; }

    /// <summary>
    /// True when measuring wind is allowed for this event.
    /// </summary>
    public bool CanMeasureWind =>
        DisciplineType == DisciplineType.HorizontalJump
        || DisciplineType == DisciplineType.Track && DistanceMetres is > 0 and <= WindDistanceLimitMetres;

    /// <summary>
    /// True for an event run outside of the stadium (a marathon, and cross-country).
    /// </summary>
    public bool OutsideStadium { get; private set; }

    /// <summary>
    /// Marks the event run outside of the stadium; only a track run can be.
    /// </summary>
    public void SetOutsideStadium(bool outside) =>
        OutsideStadium = outside && DisciplineType == DisciplineType.Track;

    /// <summary>
    /// Is this the code or name of a cross-country or road race?
    /// </summary>
    public static bool LooksOutsideStadium(string code, string name) =>
        System.Text.RegularExpressions.Regex.IsMatch(code, @"(XC|RR|RW)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase)
        || System.Text.RegularExpressions.Regex.IsMatch(name,
            @"murdmaa|maantee|maraton|marathon|cross.?country|road|tänava", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

    /// <summary>Attempts in a field event; null means the rules from the discipline.</summary>
    public int? NumberOfAttempts { get; private set; }

    /// <summary>Athletes who reach the final attempts in a field event.</summary>
    public int? NumberOfQualified { get; private set; }

    /// <summary>Are the athletes regrouped when only a few are left?</summary>
    public bool Regroup { get; private set; }

    /// <summary>After which attempt.</summary>
    public int? RegroupAfter { get; private set; }

    public bool RegroupBeforeLast { get; private set; }

    /// <summary>
    /// Code and Name stay empty here; only the public constructor and Update refuse a blank one.
    /// </summary>
    private EventDefinition()
    {
    }

    /// <summary>
    /// A new event is never a relay team of more than one: TeamSize starts at 1 and only
    /// SetTeamSize raises it.
    /// </summary>
    public EventDefinition(
        Guid id,
        string code,
        string name,
        DisciplineType disciplineType,
        int? distanceMetres,
        bool requiresWind)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            throw new DomainException("Event code is required.");
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            throw new DomainException("Event name is required.");
        }

        Id = id;
        Code = code.Trim();
        Name = name.Trim();
        DisciplineType = disciplineType;
        DistanceMetres = distanceMetres;
        RequiresWind = requiresWind;
        // Guessed from the trimmed code and name, and only for a track run: a code ending in XC,
        // RR or RW in any case, or a name with "marathon", counts as outside the stadium, while a
        // throw named "Road ..." stays inside.
        OutsideStadium = disciplineType == DisciplineType.Track && LooksOutsideStadium(Code, Name);
    }

    /// <summary>
    /// Unlike the constructor, OutsideStadium is taken from the caller here and not guessed again
    /// from the code and name.
    /// </summary>
    public void Update(
        string code,
        string name,
        DisciplineType disciplineType,
        int? distanceMetres,
        bool requiresWind,
        bool outsideStadium,
        bool inUse)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            throw new DomainException("Event code is required.");
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            throw new DomainException("Event name is required.");
        }

        // Compared with the stored kind before it is overwritten below. A kind that does not
        // change passes even when the event is in use.
        if (inUse && disciplineType != DisciplineType)
        {
            throw new DomainException(
                "The kind of the event cannot be changed: competitions have it already (their start lists and results are of this kind).");
        }

        Code = code.Trim();
        Name = name.Trim();
        DisciplineType = disciplineType;
        DistanceMetres = distanceMetres;
        RequiresWind = requiresWind;

        // A relay turned into any other kind falls back to one runner, so the rule of SetTeamSize,
        // that only a relay has a team, still holds afterwards.
        if (DisciplineType != DisciplineType.Relay)
        {
            TeamSize = 1; // a team of one is not a relay
        }

        // Runs after DisciplineType is assigned, so the new kind decides: true for a field event
        // is stored as false.
        SetOutsideStadium(outsideStadium);
    }

    // How many runners make up a relay team.
    public int TeamSize { get; private set; } = 1;

    /// <summary>
    /// One runner is accepted for any kind. Two to twelve are accepted only for a relay.
    /// </summary>
    public void SetTeamSize(int teamSize)
    {
        if (teamSize < 1 || teamSize > 12)
        {
            throw new DomainException("A relay team has between 1 and 12 runners.");
        }

        if (teamSize > 1 && DisciplineType != DisciplineType.Relay)
        {
            throw new DomainException("Only a relay event has a team.");
        }

        TeamSize = teamSize;
    }

    /// <summary>The way a field event is run.</summary>
    public AttemptRules AttemptRules => new(NumberOfAttempts, NumberOfQualified, Regroup, RegroupAfter, RegroupBeforeLast);

    public void SetAttemptRules(AttemptRules rules)
    {
        // If Validate throws, none of the five fields has been written yet, so the event keeps its
        // old rules.
        rules.Validate();
        NumberOfAttempts = rules.NumberOfAttempts;
        NumberOfQualified = rules.NumberOfQualified;
        Regroup = rules.Regroup;
        RegroupAfter = rules.RegroupAfter;
        RegroupBeforeLast = rules.RegroupBeforeLast;
    }
}
