/*
 * Holds race-walk constants (card symbols, card counts and a rule reference), maps race distance
 * to penalty time, and recognises walk events by code or name.
 */
using System.Text.RegularExpressions;

namespace EvnoVik.Domain.Results.Track;

public static class WalkRules
{
    public const string LossOfContact = "~";

    public const string BentKnee = "<";

    public const int ToPenaltyZone = 3;

    public const int Disqualifies = 4;

    public const string DisqualificationRule = "TR54.7.5";

    /// <summary>
    /// Each band's bound is inclusive: 10,000 m gives 1 minute and 10,001 m gives 2, while null or
    /// up to 5,000 m gives half a minute.
    /// </summary>
    public static TimeSpan PenaltyTime(int? distanceMetres)
        => TimeSpan.FromMinutes(distanceMetres switch
        {
            null or <= 5_000 => 0.5,
            <= 10_000 => 1,
            <= 20_000 => 2,
            <= 30_000 => 3,
            <= 35_000 => 3.5,
            <= 40_000 => 4,
            _ => 5,
        });

    public static bool IsWalk(string? code, string? name)
    {
        var combined = ((code ?? string.Empty) + " " + (name ?? string.Empty)).ToLowerInvariant();
        if (combined.Contains("käim")
            || combined.Contains("kaim")
            || combined.Contains("walk"))
        {
            return true;
        }

        // A numeric discipline mark such as 20000W.
        return Regex.IsMatch(code ?? string.Empty, @"^\d+(m|km)?W$", RegexOptions.IgnoreCase);
    }
}
