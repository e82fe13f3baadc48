namespace EvnoVik.Desktop.Core.Api;

/// <summary>One recorded attempt in the vertical heat's own jump-off — wire shape.</summary>
public sealed record JumpOffAttemptInfo(Guid HeatAthleteId, int Round, int HeightCentimetres, VerticalAttemptOutcome Outcome);

/// <summary>One jump-off placement (the athlete's declared rank) — wire shape.</summary>
public sealed record JumpOffPlacementInfo(Guid HeatAthleteId, int Rank);

/// <summary>
/// The vertical heat's jump-off ladder — wire shape. IsDecided says whether a winner has been settled;
/// NextHeightCentimetres is the height for the next attempt.
/// </summary>
public sealed record JumpOffInfo(
    int StartHeightCentimetres,
    int StepCentimetres,
    bool IsDecided,
    Guid? WinnerHeatAthleteId,
    int CurrentRound,
    int NextHeightCentimetres,
    IReadOnlyList<Guid> Remaining,
    IReadOnlyList<Guid> Pending,
    IReadOnlyList<JumpOffPlacementInfo> Placements,
    IReadOnlyList<JumpOffAttemptInfo> Attempts);

/// <summary>
/// One vertical heat's result — wire shape. BarHeightCentimetres, BarSchedule and
/// CombinedStepCentimetres are optional and null when not supplied.
/// </summary>
public sealed record VerticalHeatInfo(
    Guid HeatId,
    HeatStatus Status,
    ResultStatus ResultStatus,
    IReadOnlyList<Guid> TiedForFirst,
    bool JumpOffAvailable,
    JumpOffInfo JumpOff,
    IReadOnlyList<VerticalAthleteInfo> Athletes,
    int? BarHeightCentimetres = null,
    IReadOnlyList<int>? BarSchedule = null,
    int? CombinedStepCentimetres = null);

public sealed record VerticalAttemptInfo(int HeightCentimetres, int AttemptNumber, VerticalAttemptOutcome Outcome);

/// <summary>
/// Trailing parameters have defaults, so existing callers still compile. Country defaults to an
/// empty string rather than null, unlike Club.
/// </summary>
public sealed record VerticalAthleteInfo(
    Guid HeatAthleteId,
    string FirstName,
    string LastName,
    string Bib,
    int StartingPosition,
    ParticipationStatus ParticipationStatus,
    bool OutOfCompetition,
    string StatusReason,
    bool IsEliminated,
    int? BestHeightCentimetres,
    int? Rank,
    IReadOnlyList<VerticalAttemptInfo> Attempts,
    QualificationMark QualificationMark = EvnoVik.Desktop.Core.Api.QualificationMark.None,
    string? Club = null,
    int? InitialHeightCentimetres = null,
    int? StartHeightCentimetres = null,
    int YellowCards = 0,
    string Country = "");
