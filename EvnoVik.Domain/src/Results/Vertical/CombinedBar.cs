namespace EvnoVik.Domain.Results.Vertical;

/// <summary>
/// WA TR 39.8.4: in combined events the step of the bar is steady,
/// 3 cm in the high jump and 10 cm in the pole vault.
/// </summary>
public static class CombinedBar
{
    public const int HighJumpStep = 3;
    public const int PoleVaultStep = 10;

    /// <summary>
    /// This uses the same pole vault test as BarRaise: PV in the code, or pole or teivas in the
    /// name, gives 10 cm.
    /// </summary>
    public static int StepCentimetres(string eventCode, string? eventName = null) =>
        BarRaise.IsPoleVault(eventCode, eventName) ? PoleVaultStep : HighJumpStep;

    /// <summary>WA TR 39.8.4: every height is exactly one step above the one before.</summary>
    public static string? CheckSchedule(IReadOnlyList<int> heights, int step)
    {
        // Heights are taken in the given order, not sorted, so a repeated or falling height
        // differs from the step and fails. An empty list or a single height passes.
        for (var i = 1; i < heights.Count; i++)
            if (heights[i] - heights[i - 1] != step)
                return $"In a combined event the bar goes up by {step} cm every time (WA TR 39.8.4): {heights[i - 1]} cm is followed by {heights[i]} cm.";
        return null;
    }

    /// <summary>Just one height: above the lowest height it must be a whole number of steps higher.</summary>
    public static string? CheckHeight(int height, int? lowest, int step) => (lowest, step) switch
    {
        (var l, _) when l is null || height <= l => null,
        (int l, _) when (height - l) % step != 0 => $"In a combined event the bar goes up by {step} cm every time (WA TR 39.8.4): " +
            $"from {l} cm the next heights are {l + step}, {l + 2 * step}, {l + 3 * step} cm ...",
        _ => null
    };
}
