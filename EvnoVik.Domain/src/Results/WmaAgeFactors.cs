using System.Globalization;
using System.Text.RegularExpressions;
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Events;

namespace EvnoVik.Domain.Results;

/// <summary>
/// The age-grading factors (WMA 2023): how good a mark is for that athlete's age and sex.
/// Bundled in the assembly as <c>wma-age-factors-2023.csv</c>.
/// </summary>
public static partial class WmaAgeFactors
{
    public const string Edition = "WMA 2023";
    /// <summary>
    /// Below this age Factor gives null. GroupFactor rounds down to the five-year group, so age 47
    /// looks up 45 and age 34 gets null.
    /// </summary>
    public const int FirstAge = 30;
    /// <summary>
    /// Older ages are looked up at this one, so 115 uses the factor for 110. Mixed sex never has a
    /// factor.
    /// </summary>
    public const int LastAge = 110;

    /// <summary>The factor, or null if there is no factor for that event, sex or age. Ages above the last one use the last one.</summary>
    public static double? Factor(string key, Sex sex, int age) =>
        key is not null && sex != Sex.Mixed && age >= FirstAge
        && Table.Value.TryGetValue((key, sex, Math.Min(age, LastAge)), out var factor) ? factor : null;

    /// <summary>For a masters age group (age 35 and older) the factor at the start of the age group;<br />
    /// under 35 there is no group and the result is null.</summary>
    public static double? GroupFactor(string key, Sex sex, int age) =>
        age >= MastersClasses.FirstAge ? Factor(key, sex, age / 5 * 5) : null;

    /// <summary>The age-graded performance: the performance multiplied by the factor.</summary>
    public static double Graded(double performance, double factor) => performance * factor;

    /// <summary>Linking the event with the WMA table: the WMA code of the event, or null if there is no WMA age factor for it<br />
    /// (odd distances, standing events, events outside the stadium ...). Events are determined from the code, the English and Estonian name and the distance;<br />
    /// the half marathon is checked before the marathon.</summary>
    public static string? KeyOf(DisciplineType type, int? distanceMetres, string code, string name, bool outsideStadium = false)
    {
        // Code and name are joined and lowered so that the lowercase words below can match either
        // one.
        var full = $"{code} {name}".ToLowerInvariant();
        // Codes are compared whole after trimming and upper-casing, so " pv" becomes "PV".
        var shortCode = code.Trim().ToUpperInvariant();
        switch (type)
        {
            case DisciplineType.VerticalJump:
                if (Has(full, "teiv", "pole") || shortCode == "PV") return "PV";
                return Has(full, "kõrgus", "korgus", "high") || shortCode == "HJ" ? "HJ" : null;
            case DisciplineType.HorizontalJump:
                // Standing jumps are ruled out first, so a standing long or triple jump never gets
                // LJ or TJ.
                if (Has(full, "paigalt", "hoota", "standing")) return null;
                if (Has(full, "kolmik", "triple") || shortCode == "TJ") return "TJ";
                return Has(full, "kaugus", "long") || shortCode == "LJ" ? "LJ" : null;
            case DisciplineType.Throw:
                // Standing throws and ball throws have no WMA factors.
                if (Has(full, "paigalt", "hoota", "standing", "pall")) return null;
                if (Has(full, "kuul", "shot") || shortCode == "SP") return "SP";
                if (Has(full, "ketas", "ketta", "discus") || shortCode == "DT") return "DT";
                if (Has(full, "vasar", "hammer") || shortCode == "HT") return "HT";
                if (Has(full, "oda", "javelin") || shortCode == "JT") return "JT";
                if (Has(full, "raskus", "weight") || shortCode == "WT") return "WT";
                return null;
            case DisciplineType.Track:
                // A stored distance wins over a distance read from the name.
                var metres = distanceMetres ?? DistanceInName(full);
                // This must stay above the marathon check, because "poolmaraton" and "half
                // marathon" contain "maraton" and "marathon".
                if (Has(full, "poolmaraton", "half marathon", "half-marathon") || shortCode == "HM") return "HM";
                if (Has(full, "maraton", "marathon") || shortCode == "MAR") return "MAR";
                // Walks, hurdles and steeple are matched before the flat distances, so "5000m
                // walk" gives 5000W, not 5000. At an unlisted distance they give null rather than
                // a flat key.
                if (Has(full, "käim", "kaim", "walk") || WalkCode().IsMatch(shortCode))
                    return metres switch { 3000 => "3000W", 5000 => "5000W", 10000 => "10KW", 20000 => "20KW", _ => null };
                // The 80, 100 and 110 m hurdles all share SH, and 200 to 400 m share LH.
                if (Has(full, "tõkk", "tõke", "tokk", "hurdle") || HurdleCode().IsMatch(shortCode))
                    return metres switch { 60 => "60H", 80 or 100 or 110 => "SH", 200 or 300 or 400 => "LH", _ => null };
                if (Has(full, "takistus", "steeple") || shortCode.EndsWith("SC", StringComparison.Ordinal))
                    return metres is 2000 or 3000 ? "SC" : null;
                // This comes after the marathon checks, so half marathons and marathons keep their
                // factors while other events outside the stadium get none.
                if (outsideStadium || EventDefinition.LooksOutsideStadium(code, name) || Has(full, "kross", "cross", "ekiden", "tunnijooks"))
                    return null;
                // A name with mile or exactly 1609 m gives the mile.
                if (Has(full, "miil", "mile") || metres == 1609) return "MILE";
                return metres switch
                {
                    60 => "60", 100 => "100", 200 => "200", 400 => "400", 800 => "800", 1000 => "1000", 1500 => "1500",
                    3000 => "3000", 5000 => "5000", 10000 => "10000", _ => null
                };
            default:
                return null;
        }
    }

    public static string? KeyOf(EventDefinition definition) =>
        KeyOf(definition.DisciplineType, definition.DistanceMetres, definition.Code, definition.Name, definition.OutsideStadium);

    /// <summary>
    /// These are the same keys KeyOf can return.
    /// </summary>
    public static readonly IReadOnlyList<string> Keys =
        ["60", "100", "200", "400", "800", "1000", "1500", "MILE", "3000", "5000", "10000",
         "60H", "SH", "LH", "SC", "HJ", "PV", "LJ", "TJ", "SP", "DT", "HT", "JT", "WT", "3000W", "5000W", "10KW", "20KW", "HM", "MAR"];

    /// <summary>
    /// The table is read on the first lookup only. Lazy's default mode also caches a failed load,
    /// so later lookups rethrow the same exception.
    /// </summary>
    private static readonly Lazy<Dictionary<(string Key, Sex Sex, int Age), double>> Table = new(Load);

    /// <summary>
    /// string.Contains is ordinal and case-sensitive, which is why the text is lowered first. Words
    /// match anywhere, also inside longer words.
    /// </summary>
    private static bool Has(string text, params string[] words) => words.Any(text.Contains);

    /// <summary>"5000m", "Jooks 5 km", "1500 m" in the name: digits and "m" with no letter after m, km x1000.</summary>
    private static int? DistanceInName(string text)
    {
        // Kilometres accept a comma or a point, so "21,1 km" gives 21100 and "5 km" gives 5000.
        var km = KilometresInName().Match(text);
        if (km.Success && double.TryParse(km.Groups[1].Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var kilometres))
            return (int)Math.Round(kilometres * 1000);
        var metres = MetresInName().Match(text);
        return metres.Success ? int.Parse(metres.Groups[1].Value, CultureInfo.InvariantCulture) : null;
    }

    [GeneratedRegex(@"(\d+(?:[.,]\d+)?)\s*km")]
    private static partial Regex KilometresInName();

    /// <summary>
    /// This needs two to five digits with no digit, point or comma before them and no letter after
    /// the m. "1500 m" and "60m" match, but "100 meetrit" and "1,5 m" do not.
    /// </summary>
    [GeneratedRegex(@"(?<![\d.,])(\d{2,5})\s*m(?![a-zõäöü])")]
    private static partial Regex MetresInName();

    /// <summary>
    /// This matches walk codes such as 3000W or 20KW.
    /// </summary>
    [GeneratedRegex(@"^\d+K?W$")]
    private static partial Regex WalkCode();

    /// <summary>
    /// This matches hurdle codes such as 60H or 110MH.
    /// </summary>
    [GeneratedRegex(@"^\d+M?H$")]
    private static partial Regex HurdleCode();

    /// <summary>key;M|F;age;factor. Loaded once.</summary>
    private static Dictionary<(string Key, Sex Sex, int Age), double> Load()
    {
        // The resource name must match the manifest name exactly. If it is absent, the first
        // lookup throws.
        using var stream = typeof(WmaAgeFactors).Assembly.GetManifestResourceStream("wma-age-factors-2023.csv")
            ?? throw new InvalidOperationException("The WMA age factors are missing from the build.");
        using var reader = new StreamReader(stream);
        var records = new Dictionary<(string Key, Sex Sex, int Age), double>();
        while (reader.ReadLine() is { } line)
        {
            // Blank lines and lines starting with # are skipped.
            if (line.Length == 0 || line[0] == '#') continue;
            var parts = line.Split(';');
            // Any sex other than M is read as female. A repeated key, sex and age keeps the last
            // row.
            records[(parts[0], parts[1] == "M" ? Sex.Male : Sex.Female, int.Parse(parts[2], CultureInfo.InvariantCulture))]
                = double.Parse(parts[3], CultureInfo.InvariantCulture);
        }
        return records;
    }
}
