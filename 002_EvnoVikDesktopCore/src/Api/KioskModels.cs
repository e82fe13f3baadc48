using System;
using System.Collections.Generic;

namespace EvnoVik.Desktop.Core.Api;

/// <summary>
/// Both wind flags default to false when not supplied.
/// </summary>
public sealed record FieldHeatInfo(Guid HeatId, HeatStatus Status, ResultStatus ResultStatus, FieldRoundPlanInfo Plan, IReadOnlyList<FieldAthleteInfo> Athletes, bool WindMeasured = false, bool WindCanMeasure = false);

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
