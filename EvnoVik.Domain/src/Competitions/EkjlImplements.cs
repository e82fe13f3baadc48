/*
 * Looks up the throwing weight or hurdle setting for an event from two fixed tables keyed by sex
 * and age class. The hurdle table also takes the race distance in metres. For returns the tabled
 * text as printed, such as "0,75 kg" or "76,2 cm, 12 m / 8,00 m", and returns null whenever no row
 * matches rather than throwing. The null age class key has its own rows in both tables.
 */
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Events;

namespace EvnoVik.Domain.Competitions;

/// <summary>
/// The competition implements of the EKJL's Riistakava (EKJL §4.7.1-4.7.2):
/// the throwing weights and the hurdle settings by sex and age class.
/// </summary>
public static class EkjlImplements
{
    // EKJL §4.7.1-4.7.2: shot, discus, hammer, javelin — by the age class to the
    // gender.
    private static readonly Dictionary<(Sex, string?), (string Sp, string Dt, string Ht, string Jt)> Weights = new()
    {
        [(Sex.Female, "U14")] = ("2 kg", "0,6 kg", "2 kg", "400 g"),
        [(Sex.Female, "U16")] = ("3 kg", "0,75 kg", "3 kg", "400 g"),
        [(Sex.Female, "U18")] = ("3 kg", "1 kg", "3 kg", "500 g"),
        [(Sex.Female, "U20")] = ("4 kg", "1 kg", "4 kg", "600 g"),
        [(Sex.Female, "U23")] = ("4 kg", "1 kg", "4 kg", "600 g"),
        [(Sex.Female, null)] = ("4 kg", "1 kg", "4 kg", "600 g"),
        [(Sex.Male, "U14")] = ("3 kg", "0,75 kg", "3 kg", "500 g"),
        [(Sex.Male, "U16")] = ("4 kg", "1 kg", "4 kg", "600 g"),
        [(Sex.Male, "U18")] = ("5 kg", "1,5 kg", "5 kg", "700 g"),
        [(Sex.Male, "U20")] = ("6 kg", "1,75 kg", "6 kg", "800 g"),
        [(Sex.Male, "U23")] = ("7,26 kg", "2 kg", "7,26 kg", "800 g"),
        [(Sex.Male, null)] = ("7,26 kg", "2 kg", "7,26 kg", "800 g"),
    };

    // EKJL §4.6.3.1, §3.4.1.3 (hurdles): the height, then the distance to the
    // first hurdle and the spacing between hurdles.
    private static readonly Dictionary<(Sex, string?, int), string> Hurdles = new()
    {
        [(Sex.Female, "U14", 60)] = "68 cm, 12 m / 7,50 m",
        [(Sex.Female, "U14", 80)] = "68 cm, 12 m / 7,50 m",
        [(Sex.Female, "U14", 200)] = "68 cm, 20 m / 35 m",
        [(Sex.Female, "U16", 60)] = "76,2 cm, 12 m / 8,00 m",
        [(Sex.Female, "U16", 100)] = "76,2 cm, 12 m / 8,00 m",
        [(Sex.Female, "U16", 300)] = "76,2 cm, 50 m / 35 m",
        [(Sex.Female, "U18", 60)] = "76,2 cm, 13 m / 8,50 m",
        [(Sex.Female, "U18", 100)] = "76,2 cm, 13 m / 8,50 m",
        [(Sex.Female, "U18", 400)] = "76,2 cm, 45 m / 35 m",
        [(Sex.Female, "U20", 60)] = "83,8 cm, 13 m / 8,50 m",
        [(Sex.Female, "U20", 100)] = "83,8 cm, 13 m / 8,50 m",
        [(Sex.Female, "U20", 400)] = "76,2 cm, 45 m / 35 m",
        [(Sex.Female, "U23", 60)] = "83,8 cm, 13 m / 8,50 m",
        [(Sex.Female, "U23", 100)] = "83,8 cm, 13 m / 8,50 m",
        [(Sex.Female, "U23", 400)] = "76,2 cm, 45 m / 35 m",
        [(Sex.Female, null, 60)] = "83,8 cm, 13 m / 8,50 m",
        [(Sex.Female, null, 100)] = "83,8 cm, 13 m / 8,50 m",
        [(Sex.Female, null, 400)] = "76,2 cm, 45 m / 35 m",
        [(Sex.Male, "U14", 60)] = "68 cm, 12,50 m / 8,00 m",
        [(Sex.Male, "U14", 80)] = "68 cm, 12,50 m / 8,00 m",
        [(Sex.Male, "U14", 200)] = "68 cm, 20 m / 35 m",
        [(Sex.Male, "U16", 60)] = "83,8 cm, 13 m / 8,50 m",
        [(Sex.Male, "U16", 110)] = "83,8 cm, 13 m / 8,50 m",
        [(Sex.Male, "U16", 300)] = "76,2 cm, 50 m / 35 m",
        [(Sex.Male, "U18", 60)] = "91,4 cm, 13,72 m / 9,14 m",
        [(Sex.Male, "U18", 110)] = "91,4 cm, 13,72 m / 9,14 m",
        [(Sex.Male, "U18", 400)] = "83,8 cm, 45 m / 35 m",
        [(Sex.Male, "U20", 60)] = "99,1 cm, 13,72 m / 9,14 m",
        [(Sex.Male, "U20", 110)] = "99,1 cm, 13,72 m / 9,14 m",
        [(Sex.Male, "U20", 400)] = "91,4 cm, 45 m / 35 m",
        [(Sex.Male, "U23", 60)] = "106,7 cm, 13,72 m / 9,14 m",
        [(Sex.Male, "U23", 110)] = "106,7 cm, 13,72 m / 9,14 m",
        [(Sex.Male, "U23", 400)] = "91,4 cm, 45 m / 35 m",
        [(Sex.Male, null, 60)] = "106,7 cm, 13,72 m / 9,14 m",
        [(Sex.Male, null, 110)] = "106,7 cm, 13,72 m / 9,14 m",
        [(Sex.Male, null, 400)] = "91,4 cm, 45 m / 35 m",
    };

    /// <summary>
    /// One implement of an event: for a hurdle race ("60H", "110H", ...) the
    /// hurdle setting, for a throw (SP, DT, HT, JT) the weight; null when none
    /// is tabled.
    /// </summary>
    public static string? For(Sex sex, string? ageClass, string kind)
    {
        // The age class is normalized first because the table keys are exact strings; it must end
        // up as one of the listed classes or null to find a row.
        ageClass = AgeClasses.Normalize(ageClass);
        // Any Sex value other than Male or Female gets null at once, since neither table has rows
        // for it.
        if (sex is not (Sex.Male or Sex.Female)) return null;
        // Trimming and upper-casing lets " sp" or "60h" match the same rows as "SP" and "60H".
        kind = kind.Trim().ToUpperInvariant();
        // A kind ending in H whose remaining part is a number is a hurdle race. For "110H" that
        // part is 110, and a female athlete gets null because female rows have no 110. A bare "H"
        // parses no number and falls through to the weights, where the switch returns null.
        if (kind.EndsWith('H') && int.TryParse(kind[..^1], out var metres))
            return Hurdles.GetValueOrDefault((sex, ageClass, metres));
        // A class with no row, such as "U12", yields null for every throw.
        if (!Weights.TryGetValue((sex, ageClass), out var weight)) return null;
        // Only the four throw codes pick a column; any other kind, such as "LJ", returns null even
        // when the sex and class row exists.
        return kind switch
        {
            "SP" => weight.Sp,
            "DT" => weight.Dt,
            "HT" => weight.Ht,
            "JT" => weight.Jt,
            _ => null,
        };
    }
}
