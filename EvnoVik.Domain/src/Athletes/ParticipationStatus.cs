namespace EvnoVik.Domain.Athletes;

/// <summary>How an athlete participates in an event (startlist / preliminary list status).</summary>
public enum ParticipationStatus
{
    /// <summary>Competes normally.</summary>
    Active,

    /// <summary>Did not start.</summary>
    Dns,

    /// <summary>Did not finish.</summary>
    Dnf,

    /// <summary>Disqualified.</summary>
    Dq,

    /// <summary>Not eligible to compete (DNE).</summary>
    Dne,

    /// <summary>Retired.</summary>
    Retired
}
