namespace EvnoVik.Domain.Results.Vertical;

/// <summary>
/// WA TR 26.4.1 and 26.4.2: the bar can not go up by less than 2 cm (in the pole vault, 5 cm),
/// and the raise of the bar can not grow.
/// </summary>
public static class BarRaise
{
    /// <summary>2 cm in the high jump, 5 cm in the pole vault.</summary>
    public static int MinimumStep(string eventCode, string? eventName = null) =>
        BarRaise.IsPoleVault(eventCode, eventName) ? 5 : 2;

    /// <summary>Is the event the pole vault (the code contains PV, or the English name pole vault / the Estonian one teivasthüpe).</summary>
    public static bool IsPoleVault(string eventCode, string? eventName = null) =>
        eventCode.Contains("PV", StringComparison.OrdinalIgnoreCase) ||
        (eventName is not null && (eventName.Contains("pole", StringComparison.OrdinalIgnoreCase) || eventName.Contains("teivas", StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// May the event go from the heights so far to the next? Heights are ascending, for all the athletes as one.
    /// Returns why not, or <c>null</c> if it may. The first height has no limit.
    /// </summary>
    public static string? Check(IReadOnlyCollection<int> heightsSoFar, int next, int minimumStep)
    {
        // Repeated heights, such as several athletes at one height, count once, and the input
        // order does not matter.
        var heights = heightsSoFar.Distinct().Order().ToList();
        // With no heights yet, or with a next height at or below the top one, nothing is checked
        // here.
        if (heights.Count == 0 || next <= heights[^1])
            return null;
        var raise = next - heights[^1];
        // For example, in the high jump from 200 cm, 201 is refused and 202 is allowed.
        if (raise < minimumStep)
            return $"The bar goes up by at least {minimumStep} cm (WA TR 26.4.1): from {heights[^1]} cm the next height is {heights[^1] + minimumStep} cm or more.";
        // Two heights are needed to know the last raise: after 200 and 205 the next height is at
        // most 210.
        if (heights.Count >= 2 && raise > heights[^1] - heights[^2])
            return $"The raise of the bar never grows (WA TR 26.4.2): the last one was {heights[^1] - heights[^2]} cm, so the next height is at most {heights[^1] + heights[^1] - heights[^2]} cm.";
        return null;
    }

    /// <summary>Whole schedule of the heights: every height is checked against the ones below it.</summary>
    public static string? CheckSchedule(IReadOnlyList<int> heights, int minimumStep)
    {
        // The schedule is checked in sorted form without repeats. The first height is free, and
        // each later one is checked against all the heights below it.
        var ascending = heights.Distinct().Order().ToList();
        for (var i = 1; i < ascending.Count; i++)
        {
            var reason = Check(ascending.Take(i).ToList(), ascending[i], minimumStep);
            if (reason is not null) return reason;
        }
        return null;
    }
}
