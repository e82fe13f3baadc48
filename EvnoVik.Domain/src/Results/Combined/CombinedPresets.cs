/*
 * Holds the built-in combined-event presets and maps discipline codes onto them. Each preset pairs
 * a part code with one of the score formulas declared below, and the same formula instance is
 * shared wherever an event repeats across presets. DefaultFor turns an event code, indoor flag and
 * age class into a preset key, and Find looks that key up in All. KindOf reduces a single
 * discipline to the part-code form used inside the presets, such as "60H", "1000", "BALL" or a
 * two-character field code.
 */
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Events;
using System.Globalization;

namespace EvnoVik.Domain.Results.Combined;

/// <summary>
/// Built-in combined-event score tables.
/// </summary>
public static class CombinedPresets
{
    /// <summary>
    /// Each formula is built once and referenced by every preset that needs it: ShotMen, for
    /// example, serves the decathlon, the indoor heptathlon and the men's masters throws. The jump
    /// and vault formulas pass a fourth argument of 100, which the running and throwing formulas
    /// leave out.
    /// </summary>
    private static readonly ScoreFormula Sprint100 = new(25.4347, 18, 1.81);
    private static readonly ScoreFormula LongJumpMen = new(0.14354, 220, 1.4, 100);
    private static readonly ScoreFormula ShotMen = new(51.39, 1.5, 1.05);
    private static readonly ScoreFormula HighJumpMen = new(0.8465, 75, 1.42, 100);
    private static readonly ScoreFormula Run400 = new(1.53775, 82, 1.81);
    private static readonly ScoreFormula Hurdles110 = new(5.74352, 28.5, 1.92);
    private static readonly ScoreFormula Discus = new(12.91, 4, 1.1);
    private static readonly ScoreFormula PoleVault = new(0.2797, 100, 1.35, 100);
    private static readonly ScoreFormula Javelin = new(10.14, 7, 1.08);
    private static readonly ScoreFormula Run1500 = new(0.03768, 480, 1.85);
    private static readonly ScoreFormula Hurdles100Women = new(9.23076, 26.7, 1.835);
    private static readonly ScoreFormula HighJumpWomen = new(1.84523, 75, 1.348, 100);
    private static readonly ScoreFormula ShotWomen = new(56.0211, 1.5, 1.05);
    private static readonly ScoreFormula Run200 = new(4.99087, 42.5, 1.81);
    private static readonly ScoreFormula LongJumpWomen = new(0.188807, 210, 1.41, 100);
    private static readonly ScoreFormula JavelinWomen = new(15.9803, 3.8, 1.04);
    private static readonly ScoreFormula Run800 = new(0.11193, 254, 1.88);
    private static readonly ScoreFormula Sprint60 = new(58.015, 11.5, 1.81);
    private static readonly ScoreFormula Hurdles60Men = new(20.5173, 15.5, 1.92);
    private static readonly ScoreFormula Run1000 = new(0.08713, 305.5, 1.85);
    private static readonly ScoreFormula Hurdles60Women = new(20.0479, 17, 1.835);
    private static readonly ScoreFormula Run200Men = new(5.8425, 38, 1.81);
    private static readonly ScoreFormula HammerMen = new(13.0941, 5.5, 1.05);
    private static readonly ScoreFormula WeightMen = new(47.8338, 1.5, 1.05);
    private static readonly ScoreFormula DiscusWomen = new(12.3311, 3, 1.1);
    private static readonly ScoreFormula HammerWomen = new(13.3174, 5, 1.05);
    private static readonly ScoreFormula WeightWomen = new(44.2593, 1.5, 1.05);
    /// <summary>
    /// The Ee-prefixed formulas are used only by the presets whose keys start with "ee-". Boys and
    /// girls never share one of these formulas, so a change to a boys' event leaves the girls'
    /// tables untouched.
    /// </summary>
    private static readonly ScoreFormula Ee60Boys = new(58.6, 13.1, 1.69);
    private static readonly ScoreFormula Ee60HurdlesBoys = new(20.11, 17.7, 1.81);
    private static readonly ScoreFormula Ee100Boys = new(17.34, 19.9, 1.98);
    private static readonly ScoreFormula Ee300Boys = new(1.92, 70, 1.84);
    private static readonly ScoreFormula Ee80HurdlesBoys = new(11.09, 23.4, 1.85);
    private static readonly ScoreFormula Ee1000Boys = new(0.0886, 332, 1.84);
    private static readonly ScoreFormula EeHighJumpBoys = new(0.683, 62, 1.542, 100);
    private static readonly ScoreFormula EeLongJumpBoys = new(0.1, 187, 1.54, 100);
    private static readonly ScoreFormula EePoleVaultBoys = new(0.298, 82, 1.44, 100);
    private static readonly ScoreFormula EeShotBoys = new(51.9, 1.2, 1.14);
    private static readonly ScoreFormula EeDiscusBoys = new(16.13, 3.5, 1.09);
    private static readonly ScoreFormula EeJavelinBoys = new(16.39, 8, 1.1);
    private static readonly ScoreFormula EeBallBoys = new(10.25, 8.7, 1.07);
    private static readonly ScoreFormula Ee60Girls = new(46.3, 14.15, 1.73);
    private static readonly ScoreFormula Ee60HurdlesGirls = new(19.69, 18, 1.85);
    private static readonly ScoreFormula Ee200Girls = new(5.88, 47.5, 1.7);
    private static readonly ScoreFormula Ee80HurdlesGirls = new(9.58, 24, 1.91);
    private static readonly ScoreFormula Ee600Girls = new(0.1115, 201, 1.98);
    private static readonly ScoreFormula EeHighJumpGirls = new(1.856, 58, 1.36, 100);
    private static readonly ScoreFormula EeLongJumpGirls = new(0.1798, 166, 1.47, 100);
    private static readonly ScoreFormula EeShotGirls = new(58.13, 1.13, 1.15);
    private static readonly ScoreFormula EeDiscusGirls = new(18.06, 2.4, 1.14);
    private static readonly ScoreFormula EeJavelinGirls = new(18, 5, 1.13);
    private static readonly ScoreFormula EeBallGirls = new(14.3, 5.9, 1.06);

    /// <summary>Kõik eelseadistused.</summary>
    public static IReadOnlyList<CombinedPreset> All { get; } =
    [
        new(
            "decathlon",
            "Decathlon",
            Sex.Male,
            [new("100", Sprint100), new("LJ", LongJumpMen), new("SP", ShotMen), new("HJ", HighJumpMen),
             new("400", Run400), new("110H", Hurdles110), new("DT", Discus), new("PV", PoleVault),
             new("JT", Javelin), new("1500", Run1500)],
            5),
        new(
            "heptathlon",
            "Heptathlon",
            Sex.Female,
            [new("100H", Hurdles100Women), new("HJ", HighJumpWomen), new("SP", ShotWomen), new("200", Run200),
             new("LJ", LongJumpWomen), new("JT", JavelinWomen), new("800", Run800)],
            4),
        new(
            "heptathlon-indoor",
            "Heptathlon (indoor)",
            Sex.Male,
            [new("60", Sprint60), new("LJ", LongJumpMen), new("SP", ShotMen), new("HJ", HighJumpMen),
             new("60H", Hurdles60Men), new("PV", PoleVault), new("1000", Run1000)],
            4),
        new(
            "pentathlon-indoor",
            "Pentathlon (indoor)",
            Sex.Female,
            [new("60H", Hurdles60Women), new("HJ", HighJumpWomen), new("SP", ShotWomen),
             new("LJ", LongJumpWomen), new("800", Run800)],
            0),
        new(
            "wma-throws-men",
            "Throws pentathlon (masters)",
            Sex.Male,
            [new("HT", HammerMen), new("SP", ShotMen), new("DT", Discus), new("JT", Javelin), new("WT", WeightMen)],
            0),
        new(
            "wma-throws-women",
            "Throws pentathlon (masters)",
            Sex.Female,
            [new("HT", HammerWomen), new("SP", ShotWomen), new("DT", DiscusWomen), new("JT", JavelinWomen),
             new("WT", WeightWomen)],
            0),
        new(
            "wma-pentathlon-men",
            "Pentathlon (masters)",
            Sex.Male,
            [new("LJ", LongJumpMen), new("JT", Javelin), new("200", Run200Men), new("DT", Discus),
             new("1500", Run1500)],
            0),
        new(
            "wma-pentathlon-women",
            "Pentathlon (masters)",
            Sex.Female,
            [new("100H", Hurdles100Women), new("HJ", HighJumpWomen), new("SP", ShotWomen),
             new("LJ", LongJumpWomen), new("800", Run800)],
            0),
        new(
            "ee-u14-boys",
            "U14 decathlon (Estonian table)",
            Sex.Male,
            [new("100", Ee100Boys), new("LJ", EeLongJumpBoys), new("SP", EeShotBoys), new("HJ", EeHighJumpBoys),
             new("300", Ee300Boys), new("80H", Ee80HurdlesBoys), new("DT", EeDiscusBoys),
             new("PV", EePoleVaultBoys), new("JT", EeJavelinBoys), new("1000", Ee1000Boys)],
            5),
        new(
            "ee-u14-girls",
            "U14 heptathlon (Estonian table)",
            Sex.Female,
            [new("80H", Ee80HurdlesGirls), new("HJ", EeHighJumpGirls), new("SP", EeShotGirls),
             new("200", Ee200Girls), new("LJ", EeLongJumpGirls), new("JT", EeJavelinGirls),
             new("600", Ee600Girls)],
            4),
        new(
            "ee-tv10-boys-younger",
            "TV10, boys, younger (Estonian table)",
            Sex.Male,
            [new("HJ", EeHighJumpBoys), new("60", Ee60Boys), new("LJ", EeLongJumpBoys), new("SP", EeShotBoys),
             new("PV", EePoleVaultBoys), new("DT", EeDiscusBoys), new("60H", Ee60HurdlesBoys),
             new("BALL", EeBallBoys), new("1000", Ee1000Boys)],
            0),
        new(
            "ee-tv10-boys-older",
            "TV10, boys, older (Estonian table)",
            Sex.Male,
            [new("LJ", EeLongJumpBoys), new("60", Ee60Boys), new("SP", EeShotBoys), new("HJ", EeHighJumpBoys),
             new("DT", EeDiscusBoys), new("60H", Ee60HurdlesBoys), new("PV", EePoleVaultBoys),
             new("BALL", EeBallBoys), new("1000", Ee1000Boys)],
            0),
        new(
            "ee-tv10-girls-younger",
            "TV10, girls, younger (Estonian table)",
            Sex.Female,
            [new("60", Ee60Girls), new("HJ", EeHighJumpGirls), new("BALL", EeBallGirls),
             new("LJ", EeLongJumpGirls), new("60H", Ee60HurdlesGirls), new("600", Ee600Girls)],
            0),
        new(
            "ee-tv10-girls-older",
            "TV10, girls, older (Estonian table)",
            Sex.Female,
            [new("SP", EeShotGirls), new("DT", EeDiscusGirls), new("60", Ee60Girls), new("HJ", EeHighJumpGirls),
             new("LJ", EeLongJumpGirls), new("BALL", EeBallGirls), new("60H", Ee60HurdlesGirls),
             new("600", Ee600Girls)],
            0),
    ];

    /// <summary>
    /// Returns the key of the preset that normally scores an event code, or null when no default
    /// applies. The result is meant to be passed to Find. The sex argument only matters for the
    /// pentathlon.
    /// </summary>
    public static string? DefaultFor(string code, Sex sex, bool indoor,
        string? ageClass = null)
    {
        // Trimming and upper-casing make " mdec " and "MDEC" compare the same in the switches
        // below.
        var variant = code.Trim().ToUpperInvariant();
        // Drops a one-letter sex prefix from four-character codes only, so "WHEP" becomes "HEP"
        // while a bare "HEP" is left as it is. A four-character code that starts with any other
        // letter is not shortened and falls through to null.
        if (variant.Length == 4 && variant[0] is 'F' or 'M' or 'W')
        {
            variant = variant[1..];
        }

        // U14 athletes return here and never reach the senior switch below. For example, a U14
        // "PEN" gives null rather than "pentathlon-indoor".
        if (IsU14(ageClass))
        {
            // Only outdoor decathlon and heptathlon codes have a U14 table. Indoor codes and every
            // other code give null.
            return variant switch
            {
                "DEC" when !indoor => "ee-u14-boys",
                "HEP" when !indoor => "ee-u14-girls",
                _ => null,
            };
        }

        // The guarded "HEP" arm has to come before the unguarded one, or indoor heptathlons would
        // resolve to the outdoor table. An indoor "DEC" gives null. "PEN" maps to the indoor
        // pentathlon only when indoor is true and sex is not Male.
        return variant switch
        {
            "DEC" when !indoor => "decathlon",
            "HEP" when indoor => "heptathlon-indoor",
            "HEP" => "heptathlon",
            "PEN" when indoor && sex != Sex.Male => "pentathlon-indoor",
            _ => null,
        };
    }

    /// <summary>Vanuseklass on U14.</summary>
    public static bool IsU14(string? ageClass)
        => AgeClasses.Normalize(ageClass) == "U14";

    /// <summary>
    /// Returns the part code that a discipline contributes to a combined event, or null when it
    /// cannot be a combined part. Codes are matched against code and name together, in either
    /// Estonian or English spelling.
    /// </summary>
    public static string? KindOf(DisciplineType type, int? distanceMetres,
        string code, string name)
    {
        // Joining code and name lets a marker be found in either one, for example a hurdle word
        // that appears only in the name.
        var text = (code + " " + name).ToLowerInvariant();
        if (type == DisciplineType.Throw)
        {
            // The ball check runs only for throws. A track event whose name mentions "ball" is not
            // affected by it.
            if (text.Contains("pall") || text.Contains("ball"))
            {
                return "BALL";
            }
        }

        // Track events carry their distance into the result, so a 60 m race gives "60" or "60H". A
        // track event with no distance falls through to the lookup below and then gets null from
        // the Track check there.
        if (type == DisciplineType.Track && distanceMetres is { } d)
        {
            // Race walks, steeplechase and cross-country events match these markers and are never
            // part of a preset.
            if (text.Contains("käim") || text.Contains("walk")
                || text.Contains("takistus") || text.Contains("steeple")
                || text.Contains("kross") || text.Contains("murdmaa"))
            {
                return null;
            }

            // A code ending in 'H' counts as a hurdle race even when neither text contains a
            // hurdle word. A code "60H" with distance 60 therefore gives "60H". InvariantCulture
            // keeps the digits culture-neutral.
            return text.Contains("tõkk") || text.Contains("tõke")
                || text.Contains("hurdle") || code.Trim().ToUpperInvariant().EndsWith('H')
                ? $"{d}H" : d.ToString(CultureInfo.InvariantCulture);
        }

        // For field events, the part code is taken from the masters age-factor key lookup.
        var key = WmaAgeFactors.KeyOf(type, distanceMetres, code, name, false);
        // Only a two-character key is passed through, which matches field codes like "LJ" and "SP"
        // in All. Any other length gives null, and so does any Track type.
        return key is null || key.Length != 2 || type == DisciplineType.Track ? null : key;
    }

    /// <summary>
    /// The case-insensitive match means Find("Decathlon") returns the "decathlon" preset. When no
    /// key matches, the result is null.
    /// </summary>
    public static CombinedPreset? Find(string key)
        => All.FirstOrDefault(x => string.Equals(
            x.Key, key, StringComparison.OrdinalIgnoreCase));
}
