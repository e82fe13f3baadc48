/*
 * Names five competition states, each pinned to a fixed number from 0 to 4.
 */
namespace EvnoVik.Domain.Competitions;

public enum CompetitionState
{
    Preparation = 0,
    Ready = 1,
    Running = 2,
    Finished = 3,
    Archived = 4
}
