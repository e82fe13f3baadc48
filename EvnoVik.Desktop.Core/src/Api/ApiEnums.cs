namespace EvnoVik.Desktop.Core.Api;

/// <summary>Life cycle of a competition.</summary>
public enum CompetitionState
{
    /// <summary>
    /// Hub payloads convert enums by name, so renaming a member changes the text that must match
    /// the server.
    /// </summary>
    Preparation,
    Ready,
    Running,
    Finished,
    Archived,
}

/// <summary>Kind of discipline of an event.</summary>
public enum DisciplineType
{
    Track,
    HorizontalJump,
    VerticalJump,
    Throw,
    Combined,
    Relay,
}

/// <summary>Outcome of one horizontal jump or throw attempt.</summary>
public enum FieldAttemptOutcome
{
    Valid,
    Foul,
    Pass,
}

/// <summary>Phase of a field event heat.</summary>
public enum FieldPhase
{
    Preliminary,
    Final,
    Completed,
}

/// <summary>Status of a heat.</summary>
public enum HeatStatus
{
    NoAthletes,
    Ready,
    InProgress,
    ReadyToClose,
    Closed,
}

/// <summary>Participation status of an athlete in a heat.</summary>
public enum ParticipationStatus
{
    /// <summary>
    /// Active is the default value of ParticipationStatus.
    /// </summary>
    Active,
    Dns,
    Dnf,
    Dq,
    Dne,
    Retired,
}

/// <summary>How an athlete qualified for the next round.</summary>
public enum QualificationMark
{
    /// <summary>
    /// None is the default value of QualificationMark.
    /// </summary>
    None,
    Place,
    TimeOrRank,
    Referee,
    Jury,
    Draw,
}

/// <summary>Outcome of one vertical jump attempt.</summary>
public enum VerticalAttemptOutcome
{
    Cleared,
    Failed,
    Passed,
}
