/*
 * Names five heat states; NoAthletes, listed first without a number, is 0 and so the default.
 */
namespace EvnoVik.Domain.Events;

/// <summary>Heat lifecycle states.</summary>
public enum HeatStatus
{
    NoAthletes,
    Ready,
    InProgress,
    ReadyToClose,
    Closed
}
