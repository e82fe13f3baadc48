using System;

namespace EvnoVik.Desktop.Core.Api;

// One athlete lane inside a TrackHeatInfo.
public sealed record TrackHeatAthleteInfo(
    Guid HeatAthleteId,
    string FirstName,
    string LastName,
    string Bib,
    int? Lane,
    ParticipationStatus ParticipationStatus,
    bool OutOfCompetition,
    string StatusReason,
    long? DisplayTimeMilliseconds,
    int? FinishOrder,
    decimal? Wind,
    int? Rank,
    QualificationMark QualificationMark = QualificationMark.None,
    string Club = null,
    string Members = "",
    int? ReactionTimeMilliseconds = null,
    int YellowCards = 0,
    string Country = ""
);
