namespace EvnoVik.Domain.Events;

/// <summary>
/// The least rest an athlete gets between two rounds of a track event: up to 200 m at least
/// forty-five minutes, up to a kilometre ninety, and longer races not on the same day. Between the
/// two events of a combined event at least thirty minutes.
/// </summary>
public static class ScheduleRules
{
    public static readonly TimeSpan CombinedInterval = TimeSpan.FromMinutes(30);

    /// <summary>The rest between two rounds of the same event; null where there is no minimum (the field events).</summary>
    public static TimeSpan? BetweenRounds(DisciplineType discipline, int? distanceMetres) =>
        discipline == DisciplineType.Track && distanceMetres is int metres
            ? metres switch
              {
                  <= 200  => TimeSpan.FromMinutes(45),
                  <= 1000 => TimeSpan.FromMinutes(90),
                  _       => TimeSpan.MaxValue,
              }
            : null;
}
