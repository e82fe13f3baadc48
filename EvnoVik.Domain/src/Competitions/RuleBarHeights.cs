using EvnoVik.Domain.Athletes;

namespace EvnoVik.Domain.Competitions;

/// <summary>
/// It hands over the pre-set bar heights of the competitions we stage by rule -
/// the Estonian championships and the Estonian cup, the pole vault and the other
/// vertical jumps apart. Anyone else sets them at the meeting itself.
///
/// The pattern is written the way the heights are written: a number is a height,
/// <c>+3</c> is the increment from here on, <c>+3..75</c> until there.
/// </summary>
public static class RuleBarHeights
{
    /// <summary>
    /// The heights of the round we stage by rule - or null, when the rules
    /// give none for the sex and the age class.
    /// </summary>
    public static IReadOnlyList<int>? For(CompetitionRules rules, Sex sex, string? ageClass, bool poleVault)
    {
        // Only these two rule sets have tables. Any other rules give null.
        var table = rules switch
        {
            CompetitionRules.EstonianChampionships => Championships,
            CompetitionRules.EstonianCup => Cup,
            _ => null,
        };

        // The age class is trimmed and upper-cased, so "u18" finds the U18 row. A blank class
        // becomes null and picks the senior row. A class with no row gives null and does not fall
        // back to the senior row.
        if (table is null
            || !table.TryGetValue((sex, string.IsNullOrWhiteSpace(ageClass) ? null : ageClass.Trim().ToUpperInvariant()), out var pattern))
            return null;

        // Pole vault heights stop at 620 and the other jumps at 260.
        return Expand(poleVault ? pattern.PoleVault : pattern.Others, poleVault ? 620 : 260);
    }

    /// <summary>
    /// A pattern must open with a plain height, because an increment adds to the last height. For
    /// example, "145 150 +10..170 +5" up to 180 gives 145, 150, 160, 170, 175, 180.
    /// </summary>
    public static IReadOnlyList<int> Expand(string pattern, int highest)
    {
        var heights = new List<int>();
        foreach (var token in pattern.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (!token.StartsWith('+'))
            {
                heights.Add(int.Parse(token, System.Globalization.CultureInfo.InvariantCulture));
                continue;
            }

            var parts = token.Substring(1).Split("..");
            var step = int.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture);
            var until = parts.Length > 1 ? int.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) : highest;

            // The "..until" limit never reaches past the highest height.
            while (heights[^1] + step <= Math.Min(until, highest))
                heights.Add(heights[^1] + step);
        }

        // Plain heights above the highest are dropped here, because the loop only caps the
        // increments.
        return heights.Where(h => h <= highest).ToList();
    }

    // The rest and the pole vault have their own ladders.
    private static readonly Dictionary<(Sex Sex, string? Class), (string Others, string PoleVault)> Championships = new()
    {
        [(Sex.Female, "U14")] = ("120 125 130 135 140 145 148 151 +3", "170 185 200 215 225 +10..265 +5"),
        [(Sex.Female, "U16")] = ("135 140 145 150 153 156 +3", "205 220 235 250 260 +10..290 +5"),
        [(Sex.Female, "U18")] = ("140 145 150 155 158 161 +3", "235 250 265 275 +10..345 +5"),
        [(Sex.Female, "U20")] = ("145 150 155 160 163 166 +3", "260 275 290 305 315 +10..365 +5"),
        [(Sex.Female, "U23")] = ("150 155 160 165 168 171 +3", "275 290 305 315 +10..365 +5"),
        [(Sex.Female, null)]  = ("155 160 165 170 173 176 +3", "300 315 330 340 +10..380 +5"),
        [(Sex.Male, "U14")]   = ("125 130 135 140 145 148 151 +3", "185 200 215 230 240 +10..300 +5"),
        [(Sex.Male, "U16")]   = ("145 150 155 160 165 170 173 176 +3", "260 275 290 305 315 +10..375 +5"),
        [(Sex.Male, "U18")]   = ("160 165 170 175 180 183 186 +3", "300 315 330 345 355 +10..415 +5"),
        [(Sex.Male, "U20")]   = ("170 175 180 185 190 193 196 +3", "360 375 390 405 420 430 +10..490 +5"),
        [(Sex.Male, "U23")]   = ("180 185 190 195 200 203 206 +3", "375 390 405 420 430 +10..490 +5"),
        [(Sex.Male, null)]    = ("190 195 200 203 206 +3", "400 415 430 445 460 470 +10..500 +5"),
    };

    /// <summary>
    /// Only the senior and U18 rows exist, so any other age class gives null.
    /// </summary>
    private static readonly Dictionary<(Sex Sex, string? Class), (string Others, string PoleVault)> Cup = new()
    {
        [(Sex.Female, null)]  = ("150 155 160 165 168 171 +3", "300 315 330 340 +10..380 +5"),
        [(Sex.Male, null)]    = ("180 185 190 195 200 203 206 +3", "400 415 430 445 460 470 +10..500 +5"),
        [(Sex.Female, "U18")] = ("140 145 150 155 158 161 +3", "235 250 265 275 +10..345 +5"),
        [(Sex.Male, "U18")]   = ("160 165 170 175 180 183 186 +3", "300 315 330 345 355 +10..415 +5"),
    };
}
