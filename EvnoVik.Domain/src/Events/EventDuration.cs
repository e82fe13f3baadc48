namespace EvnoVik.Domain.Events;

/// <summary>
/// How long an event will take.
/// </summary>
public static class EventDuration
{
    /// <summary>
    /// One field attempt: measuring and the recorder.
    /// </summary>
    public static readonly TimeSpan PerAttempt = TimeSpan.FromSeconds(30);

    /// <summary>
    /// How long an event takes, by its discipline and the number of its athletes.
    /// </summary>
    /// <param name="combinedPart">One part of a combined event, which has no final attempts.</param>
    /// <param name="attempts">The rules of the event; null is the usual three and three.</param>
    public static TimeSpan Estimate(
        DisciplineType discipline,
        int athletes,
        int? distanceMetres = null,
        int lanes = 8,
        bool combinedPart = false,
        AttemptRules? attempts = null) =>
        discipline switch
        {
            // Three attempts each, and three more for the best eight.
            DisciplineType.HorizontalJump or DisciplineType.Throw =>
                Max(TimeSpan.FromMinutes(20), PerAttempt * FieldAttempts(athletes, combinedPart, attempts)),
            DisciplineType.VerticalJump =>
                Max(TimeSpan.FromMinutes(30), PerAttempt * (athletes * 8)),
            DisciplineType.Track or DisciplineType.Relay =>
                (TimeSpan.FromMinutes(3) + TimeSpan.FromMinutes(distanceMetres.GetValueOrDefault(400) / 300.0))
                * Math.Max(1, (int)Math.Ceiling(athletes / (double)(lanes > 0 ? lanes : 8))),
            // Combined events carry their own length; the rest are a guess.
            _ => TimeSpan.FromMinutes(15),
        };

    /// <summary>
    /// The number of attempts in a field event. With no rules and 12 athletes: 12 × 3 + 8 × 3 = 60
    /// attempts, 30 minutes at 30 s each. For 5 athletes in a combined part it is 15 attempts, 7.5
    /// minutes, which Estimate raises to its 20-minute floor.
    /// </summary>
    private static int FieldAttempts(int athletes, bool combinedPart, AttemptRules? rules)
    {
        // Without a number of attempts the usual three and three apply, even when other rules are
        // set.
        if (rules?.NumberOfAttempts is not { } attempts)
        {
            return athletes * 3 + (combinedPart ? 0 : Math.Min(athletes, 8) * 3);
        }

        // Regrouping leaves the last attempts to the qualified athletes only.
        if (rules is { Regroup: true, RegroupAfter: { } after, NumberOfQualified: { } qualified } && after < attempts)
        {
            // For 12 athletes, 6 attempts, regrouping after 3 with 8 qualified: 12 × 3 + 8 × 3 =
            // 60. Regrouping at or after the last attempt leaves everyone every attempt.
            return athletes * after + Math.Min(athletes, qualified) * (attempts - after);
        }

        return athletes * attempts;
    }

    /// <summary>
    /// On equal values b is returned, which is the same length.
    /// </summary>
    private static TimeSpan Max(TimeSpan a, TimeSpan b) => a > b ? a : b;
}
