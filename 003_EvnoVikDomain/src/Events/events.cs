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

/// <summary>
/// Event names: fixed for the standard events, translated word by word for anything else.
/// </summary>
public static class EventNames
{
    /// <summary>
    /// The official Estonian name of a standard event. Any other name is translated word
    /// by word.
    /// </summary>
    public static string Estonian(string code, string name) =>
        Standard.TryGetValue(code, out var event_) ? event_.Estonian : WithMetres(Translate(name, EnglishWords));

    /// <summary>
    /// The official English name of a standard event.
    /// </summary>
    public static string English(string code, string name) =>
        Standard.TryGetValue(code, out var event_) ? event_.English : WithMetres(Translate(name, Words));

    /// <summary>A number followed by "m" without a space.</summary>
    private static readonly System.Text.RegularExpressions.Regex MetresWithoutSpace = new(@"(\d)m(\b|\*|$)");

    /// <summary>"3000m" written as "3000 m".</summary>
    private static string WithMetres(string text) => MetresWithoutSpace.Replace(text, "$1 m$2");

    /// <summary>
    /// The comparison is ordinal and case-sensitive: only "en" gives English, and "EN", null or any
    /// other language gives Estonian.
    /// </summary>
    public static string In(string language, string code, string name) =>
        language == "en" ? English(code, name) : Estonian(code, name);

    /// <summary>
    /// Each pair replaces within the result of the pairs before it, so a longer phrase must come
    /// before any part of it. If "teatejooks" came first, "tõkketeatejooks" would become
    /// "tõkkerelay" and never match its own pair. Matching is case-sensitive, hence both "Shot Put"
    /// and "Shot put" in the list.
    /// </summary>
    private static string Translate(string name, (string From, string To)[] pairs)
    {
        var result = name;
        foreach (var (from, to) in pairs)
        {
            result = result.Replace(from, to, StringComparison.Ordinal);
        }

        return result;
    }

    /// <summary>
    /// True for a code of the standard events — the official names apply to it.
    /// </summary>
    public static bool IsStandard(string code) => Standard.ContainsKey(code);

    /// <summary>Masters combined events: M35-M80.</summary>
    private static readonly System.Text.RegularExpressions.Regex OldCombinedCode = new(@"^M\d{2}$");

    /// <summary>Is this an old-age combined event (M35-M80)?</summary>
    public static bool IsOldMastersCombined(string code) => OldCombinedCode.IsMatch(code);

    /// <summary>
    /// Codes are looked up whole but in any case: "lj" and "4X100" are standard, while "100m" is
    /// not and goes through word-by-word translation.
    /// </summary>
    private static readonly Dictionary<string, (string Estonian, string English)> Standard = new(StringComparer.OrdinalIgnoreCase)
    {
        ["50"] = ("50 m", "50 m"),
        ["60"] = ("60 m", "60 m"),
        ["100"] = ("100 m", "100 m"),
        ["150"] = ("150 m", "150 m"),
        ["200"] = ("200 m", "200 m"),
        ["300"] = ("300 m", "300 m"),
        ["400"] = ("400 m", "400 m"),
        ["500"] = ("500 m", "500 m"),
        ["600"] = ("600 m", "600 m"),
        ["800"] = ("800 m", "800 m"),
        ["1000"] = ("1000 m", "1000 m"),
        ["1500"] = ("1500 m", "1500 m"),
        ["2000"] = ("2000 m", "2000 m"),
        ["3000"] = ("3000 m", "3000 m"),
        ["5000"] = ("5000 m", "5000 m"),
        ["10000"] = ("10 000 m", "10,000 m"),
        ["60H"] = ("60 m tõkkejooks", "60 m hurdles"),
        ["80H"] = ("80 m tõkkejooks", "80 m hurdles"),
        ["100H"] = ("100 m tõkkejooks", "100 m hurdles"),
        ["110H"] = ("110 m tõkkejooks", "110 m hurdles"),
        ["300H"] = ("300 m tõkkejooks", "300 m hurdles"),
        ["400H"] = ("400 m tõkkejooks", "400 m hurdles"),
        ["2000SC"] = ("2000 m takistusjooks", "2000 m steeplechase"),
        ["3000SC"] = ("3000 m takistusjooks", "3000 m steeplechase"),
        ["3000W"] = ("3000 m käimine", "3000 m race walk"),
        ["5000W"] = ("5000 m käimine", "5000 m race walk"),
        ["10000W"] = ("10 000 m käimine", "10,000 m race walk"),
        ["LJ"] = ("Kaugushüpe", "Long jump"),
        ["TJ"] = ("Kolmikhüpe", "Triple jump"),
        ["HJ"] = ("Kõrgushüpe", "High jump"),
        ["PV"] = ("Teivashüpe", "Pole vault"),
        ["SP"] = ("Kuulitõuge", "Shot put"),
        ["DT"] = ("Kettaheide", "Discus throw"),
        ["HT"] = ("Vasaraheide", "Hammer throw"),
        ["JT"] = ("Odavise", "Javelin throw"),
        ["WT"] = ("Raskusheide", "Weight throw"),
        ["BALL"] = ("Pallivise", "Ball throw"),
        ["DEC"] = ("Kümnevõistlus", "Decathlon"),
        ["HEP"] = ("Seitsmevõistlus", "Heptathlon"),
        ["PEN"] = ("Viievõistlus", "Pentathlon"),
        ["OCT"] = ("Kaheksavõistlus", "Octathlon"),
        ["4x100"] = ("4x100 m teatejooks", "4x100 m relay"),
        ["4x400"] = ("4x400 m teatejooks", "4x400 m relay"),
    };

    // The longer expressions first: "tõkketeatejooks" is a relay of hurdlers, and "Suur-Rootsi" and "Väike-Rootsi" are Swedish relays.
    private static readonly (string Estonian, string English)[] Words =
    [
        ("Suur-Rootsi teatejooks", "Swedish relay (long)"),
        ("Väike-Rootsi teatejooks", "Swedish relay (short)"),
        ("tõkketeatejooks", "hurdles relay"),
        ("teatejooks", "relay"),
        ("tõkkejooks", "hurdles"),
        ("takistusjooks", "steeplechase"),
        ("Käimine", "race walk"),
        ("käimine", "race walk"),
        ("Murdmaajooks", "Cross country"), ("krossijooks", "cross country"), ("krosijooks", "cross country"),
        ("maanteejooks", "road race"), ("Poolmaraton", "Half marathon"), ("Maraton", "Marathon"),
        ("Ühe miili jooks", "One mile"), ("Tunnijooks", "One hour run"), ("Viimase mehe jooks", "Last man standing"),
        ("Hoota kaugushüpe", "Standing long jump"),
        ("Kaugushüpe", "Long jump"), ("Kolmikhüpe", "Triple jump"), ("Kõrgushüpe", "High jump"),
        ("Teivashüpe", "Pole vault"), ("Kuulitõuge", "Shot put"), ("Kettaheide", "Discus throw"),
        ("Vasaraheide", "Hammer throw"), ("Odavise", "Javelin throw"), ("Raskusheide", "Weight throw"),
        ("Pallivise", "Ball throw"),
        ("Kümnevõistlus", "Decathlon"), ("Seitsmevõistlus", "Heptathlon"),
        ("Viievõistlus", "Pentathlon"), ("Kaheksavõistlus", "Octathlon"),
        ("Kolmevõistlus", "Triathlon"), ("Neljavõistlus", "Tetrathlon"), ("Kuuevõistlus", "Hexathlon"),
        ("Üheksavõistlus", "Enneathlon"), ("Üheksavõistus", "Enneathlon"),
    ];

    // English words turned into Estonian; the longer expressions first.
    private static readonly (string English, string Estonian)[] EnglishWords =
    [
        ("hurdles relay", "tõkketeatejooks"),
        ("race walk", "käimine"),
        ("Shot Put", "Kuulitõuge"), ("Shot put", "Kuulitõuge"),
        ("Javelin Throw", "Odavise"), ("Javelin throw", "Odavise"),
        ("Discus throw", "Kettaheide"), ("Discus Throw", "Kettaheide"),
        ("Hammer throw", "Vasaraheide"), ("Hammer Throw", "Vasaraheide"),
        ("Long Jump", "Kaugushüpe"), ("Long jump", "Kaugushüpe"),
        ("Triple jump", "Kolmikhüpe"), ("Triple Jump", "Kolmikhüpe"),
        ("High jump", "Kõrgushüpe"), ("High Jump", "Kõrgushüpe"),
        ("Pole vault", "Teivashüpe"), ("Pole Vault", "Teivashüpe"),
        ("steeplechase", "takistusjooks"), ("hurdles", "tõkkejooks"), ("walk", "käimine"),
        ("One Mile", "Ühe miili jooks"),
        ("Decathlon", "Kümnevõistlus"), ("Heptathlon", "Seitsmevõistlus"), ("Pentathlon", "Viievõistlus"),
    ];
}

/// <summary>
/// How long an event will take.
/// </summary>
public static class EventDuration
{
    /// <summary>
    /// One field attempt: measuring and the recorder.
    /// </summary>
    public static readonly TimeSpan PerAttempt = TimeSpan.FromSeconds(30);

    /// <summary>
    /// How long an event takes, by its discipline and the number of its athletes.
    /// </summary>
    /// <param name="combinedPart">One part of a combined event, which has no final attempts.</param>
    /// <param name="attempts">The rules of the event; null is the usual three and three.</param>
    public static TimeSpan Estimate(
        DisciplineType discipline,
        int athletes,
        int? distanceMetres = null,
        int lanes = 8,
        bool combinedPart = false,
        AttemptRules? attempts = null) =>
        discipline switch
        {
            // Three attempts each, and three more for the best eight.
            DisciplineType.HorizontalJump or DisciplineType.Throw =>
                Max(TimeSpan.FromMinutes(20), PerAttempt * FieldAttempts(athletes, combinedPart, attempts)),
            DisciplineType.VerticalJump =>
                Max(TimeSpan.FromMinutes(30), PerAttempt * (athletes * 8)),
            DisciplineType.Track or DisciplineType.Relay =>
                (TimeSpan.FromMinutes(3) + TimeSpan.FromMinutes(distanceMetres.GetValueOrDefault(400) / 300.0))
                * Math.Max(1, (int)Math.Ceiling(athletes / (double)(lanes > 0 ? lanes : 8))),
            // Combined events carry their own length; the rest are a guess.
            _ => TimeSpan.FromMinutes(15),
        };

    /// <summary>
    /// The number of attempts in a field event. With no rules and 12 athletes: 12 × 3 + 8 × 3 = 60
    /// attempts, 30 minutes at 30 s each. For 5 athletes in a combined part it is 15 attempts, 7.5
    /// minutes, which Estimate raises to its 20-minute floor.
    /// </summary>
    private static int FieldAttempts(int athletes, bool combinedPart, AttemptRules? rules)
    {
        // Without a number of attempts the usual three and three apply, even when other rules are
        // set.
        if (rules?.NumberOfAttempts is not { } attempts)
        {
            return athletes * 3 + (combinedPart ? 0 : Math.Min(athletes, 8) * 3);
        }

        // Regrouping leaves the last attempts to the qualified athletes only.
        if (rules is { Regroup: true, RegroupAfter: { } after, NumberOfQualified: { } qualified } && after < attempts)
        {
            // For 12 athletes, 6 attempts, regrouping after 3 with 8 qualified: 12 × 3 + 8 × 3 =
            // 60. Regrouping at or after the last attempt leaves everyone every attempt.
            return athletes * after + Math.Min(athletes, qualified) * (attempts - after);
        }

        return athletes * attempts;
    }

    /// <summary>
    /// On equal values b is returned, which is the same length.
    /// </summary>
    private static TimeSpan Max(TimeSpan a, TimeSpan b) => a > b ? a : b;
}
