namespace EvnoVik.Desktop.Core.Api;

// Client-side, read-only mirrors of the server-side response shapes for the field-event screens.

/// <summary>Backend response shapes for the field-event screens.</summary>
public sealed record FieldAthleteInfo(
    Guid HeatAthleteId,
    string FirstName,
    string LastName,
    string Bib,
    int StartingPosition,
    ParticipationStatus ParticipationStatus,
    bool OutOfCompetition,
    string? StatusReason,
    int? BestDistanceCentimetres,
    int? Rank,
    IReadOnlyList<FieldAttemptInfo> Attempts,
    QualificationMark QualificationMark = QualificationMark.None,
    // Result-list inlay marks; the defaults apply where they are not supplied.
    string? Club = null,
    int YellowCards = 0,
    string Country = "",
    bool UnderProtest = false);

/// <summary>
/// Marks are whole centimetres. Distance and wind are both nullable, so an attempt may carry
/// neither.
/// </summary>
public sealed record FieldAttemptInfo(int AttemptNumber, FieldAttemptOutcome Outcome, int? DistanceCentimetres, decimal? Wind);

/// <summary>
/// Unless supplied, the regroup comes after round 3 and keeps 8 finalists. RegroupAfter is
/// nullable, so a plan may carry no regroup round. Athletes are referenced by HeatAthleteId Guids.
/// </summary>
public sealed record FieldRoundPlanInfo(
    FieldPhase Phase,
    int TotalAttempts,
    int? CurrentRound,
    Guid? NextUp,
    IReadOnlyList<Guid> Order,
    IReadOnlyList<Guid> Pending,
    IReadOnlyList<Guid> Advancing,
    IReadOnlyList<Guid> NotAdvanced,
    bool RegroupApplied,
    // Partial-advancement parameters.
    int? RegroupAfter = 3,
    int FinalistCount = 8,
    bool RegroupBeforeLast = false);
