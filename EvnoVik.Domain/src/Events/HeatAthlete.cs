using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Common;
using EvnoVik.Domain.Results.Qualification;

namespace EvnoVik.Domain.Events;

/// <summary>
/// One athlete's row in one heat: place, lane, attendance, rank and the marks an official records.
/// Each setter checks only its own value, never other rows of the heat.
/// </summary>
public sealed class HeatAthlete : Entity
{
    public Guid HeatId { get; private set; }
    public Guid EventEntryId { get; private set; }

    /// <summary>
    /// Null is allowed; when set, the lane is at least 1.
    /// </summary>
    public int? Lane { get; private set; }
    /// <summary>
    /// Always at least 1 once constructed or repositioned.
    /// </summary>
    public int StartingPosition { get; private set; }

    /// <summary>Attendance of the athlete in this heat.</summary>
    public ParticipationStatus ParticipationStatus { get; private set; }

    /// <summary>Final rank in the heat, if entered.</summary>
    public int? Rank { get; private set; }

    /// <summary>
    /// A short free-text reason for the participation status; null while the athlete is active.
    /// </summary>
    public string? StatusReason { get; private set; }

    /// <summary>
    /// Whether the athlete <em>fit</em> or <em>missed</em> the qualifying standard in a qualifying
    /// round. Separate from <see cref="ParticipationStatus"/>, which is about attendance in the
    /// round; an athlete can run a qualifying round and still not have fitted.
    /// </summary>
    public QualificationMark QualificationMark { get; private set; }

    /// <summary>
    /// The rank by which the athlete qualifies, where they fitted <em>by rank</em> rather than by
    /// mark.
    /// </summary>
    public int? RoundRank { get; private set; }

    /// <summary>
    /// Invited and running, but not scored — the athlete is entered "out of competition". Distinct
    /// from <see cref="ParticipationStatus"/>, which is about attendance.
    /// </summary>
    public bool OutOfCompetition { get; private set; }

    /// <summary>
    /// The athlete's reaction time off the blocks, in milliseconds (negative, when they moved too
    /// soon). Null when not recorded.
    /// </summary>
    public int? ReactionTimeMilliseconds { get; private set; }

    /// <summary>
    /// The bar height at which the athlete starts jumping, in centimetres — a high or pole vault
    /// athlete need not start at the opening height. Null means the competition's opening height.
    /// </summary>
    public int? InitialHeightCentimetres { get; private set; }

    public bool LaneInfringement { get; private set; }

    public bool UnderProtest { get; private set; }

    /// <summary>
    /// When the athlete was called in; null when not called in.
    /// </summary>
    public DateTimeOffset? CalledInAt { get; private set; }

    /// <summary>
    /// A second call clears the time rather than refreshing it, so the first call-in time is lost.
    /// </summary>
    public void ToggleCalledIn(DateTimeOffset now) => CalledInAt = CalledInAt is null ? now : null;

    /// <summary>
    /// Leaves every property at its default and skips the checks in the public constructor.
    /// </summary>
    private HeatAthlete() { }

    public HeatAthlete(Guid id, Guid heatId, Guid eventEntryId, int startingPosition, int? lane = null)
    {
        if (startingPosition <= 0)
        {
            throw new DomainException("Starting position must be greater than zero.");
        }

        // A relational pattern never matches null, so a null lane passes while 0 or a negative
        // lane throws.
        if (lane is <= 0)
        {
            throw new DomainException("Lane must be greater than zero.");
        }

        Id = id;
        HeatId = heatId;
        EventEntryId = eventEntryId;
        StartingPosition = startingPosition;
        Lane = lane;
        ParticipationStatus = ParticipationStatus.Active;
    }

    public void MoveTo(Guid heatId, int startingPosition, int? lane)
    {
        // Reposition runs first: if the place or lane is rejected, HeatId is not changed and the
        // athlete stays in the old heat.
        Reposition(startingPosition, lane);
        HeatId = heatId;
    }

    /// <summary>
    /// Carry this heat-entry to <paramref name="eventEntryId"/>. The row keeps its place, lane and
    /// status; only which entry it belongs to changes.
    /// </summary>
    public void MoveToEntry(Guid eventEntryId)
    {
        EventEntryId = eventEntryId;
    }

    public void Reposition(int startingPosition, int? lane)
    {
        if (startingPosition <= 0)
        {
            throw new DomainException("Starting position must be greater than zero.");
        }

        if (lane is <= 0)
        {
            throw new DomainException("Lane must be greater than zero.");
        }

        StartingPosition = startingPosition;
        Lane = lane;
    }

    /// <summary>The official's record of a lane infringement and a protest; null leaves one as it is.</summary>
    public void SetMarks(bool? laneInfringement, bool? underProtest)
    {
        // Each null keeps the current flag, so one flag can be changed without touching the other.
        LaneInfringement = laneInfringement ?? LaneInfringement;
        UnderProtest     = underProtest ?? UnderProtest;
    }

    /// <summary>Record that the athlete took this place in the heat — the heat's own finishing order.</summary>
    public void SetRank(int rank)
    {
        if (rank <= 0)
        {
            throw new DomainException("Rank must be greater than zero.");
        }

        Rank = rank;
    }

    public void ClearRank() => Rank = null;

    public void SetParticipationStatus(ParticipationStatus status, string? reason = null)
    {
        // Active always clears the reason; a blank reason becomes null and any other is trimmed.
        var trimmed = status == ParticipationStatus.Active || string.IsNullOrWhiteSpace(reason) ? null : reason.Trim();
        // The 200-character limit applies to the trimmed text; nothing is stored when it is broken.
        if (trimmed is not null && trimmed.Length > 200)
        {
            throw new DomainException("The reason must be at most 200 characters.");
        }

        ParticipationStatus = status;
        StatusReason = trimmed;
    }

    /// <summary>Mark the athlete as having fitted or missed the qualifying standard.</summary>
    public void SetQualification(QualificationMark mark, int? roundRank)
    {
        QualificationMark = mark;
        // The rank is stored as given, with no range check and whatever the mark.
        RoundRank = roundRank;
    }

    /// <summary>Invited and running, but not scored against the others; false goes back to being scored.</summary>
    public void SetOutOfCompetition(bool outOfCompetition)
    {
        OutOfCompetition = outOfCompetition;
    }

    /// <summary>
    /// The height the athlete starts jumping at; null is the competition's opening height.
    /// </summary>
    public void SetInitialHeight(int? centimetres)
    {
        // Inclusive bounds in centimetres: 20 and 900 pass, 19 throws; 205 is 2.05 m. Null passes
        // and means the opening height.
        if (centimetres is < 20 or > 900)
        {
            throw new DomainException("A starting height must be between 0.20 m and 9.00 m.");
        }

        InitialHeightCentimetres = centimetres;
    }

    /// <summary>
    /// The reaction time off the blocks at the gun, negative when the athlete moved too soon. The
    /// tolerance is between minus one second and two seconds.
    /// </summary>
    public void SetReactionTime(int? milliseconds)
    {
        // Inclusive bounds: -1000 and 2000 pass; -12 is 0.012 s before the gun. Null clears the
        // time.
        if (milliseconds is < -1000 or > 2000)
        {
            throw new DomainException("A reaction time must be between -1.000 and 2.000 seconds.");
        }

        ReactionTimeMilliseconds = milliseconds;
    }
}
