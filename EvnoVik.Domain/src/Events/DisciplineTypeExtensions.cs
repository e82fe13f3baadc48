/*
 * Tells whether a discipline is a running one, meaning a track race or a relay.
 */
namespace EvnoVik.Domain.Events;

public static class DisciplineTypeExtensions
{
    public static bool IsRunning(this DisciplineType discipline) =>
        discipline == DisciplineType.Track || discipline == DisciplineType.Relay;
}
