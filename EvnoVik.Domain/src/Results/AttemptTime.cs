namespace EvnoVik.Domain.Results;

/// <summary>
/// The attempt time, the time before the jump or the throw that gives at the end of it.
/// </summary>
public static class AttemptTime
{
    /// <summary>
    /// How long the athlete has for the next attempt, in seconds.
    /// <param name="discipline">VerticalJump, or the discipline of a horizontal jump or throw.</param>
    /// <param name="poleVault">An attempt there will take a bar on.</param>
    /// <param name="combinedEvent">A multi-event.</param>
    /// <param name="left">How many attempts the athlete has left there will be more.</param>
    /// <param name="consecutive">One is made right after the other, as in a combined event.</param>
    /// <param name="firstAttempt">The first attempt of the athlete of the day.</param>
    /// </summary>
    public static int Seconds(
        Events.DisciplineType discipline,
        bool poleVault,
        bool combinedEvent,
        int left,
        bool consecutive,
        bool firstAttempt = false)
    {
        // The first attempt of the day always gets 60 seconds, before the event or any other flag
        // is looked at.
        if (firstAttempt)
        {
            return 60;
        }
        // Outside vertical jumps, poleVault, combinedEvent and left have no effect.
        if (discipline != Events.DisciplineType.VerticalJump)
        {
            return consecutive ? 120 : 60;
        }
        // One attempt left, or none, gets the longest limit, and combined events shorten it.
        if (left <= 1)
        {
            return combinedEvent ? (poleVault ? 180 :
                120) : (poleVault ? 300 :
                    180);
        }
        if (consecutive)
        {
            return poleVault ? 180 : 120;
        }
        // Reached only with two or more left and not consecutive.
        if (left > 3)
        {
            return 60;
        }
        // Two or three attempts left.
        return poleVault ? 120 :
            90;
    }
}
