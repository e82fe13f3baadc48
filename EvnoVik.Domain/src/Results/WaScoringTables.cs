/*
 * Maps an athletics event to a World Athletics scoring-table key and looks up the points a
 * performance earns in that key's table. The event is described by its discipline type, distance,
 * code and name. KeyOf first gets a raw key from TableOf, which matches Estonian and English words
 * in the lowercased code and name. It then drops throw, hurdle and steeplechase keys whose masters
 * flag or age class implies non-standard implements or heights. The tables load once, on first
 * use, from an embedded gzip resource keyed by sex code and event key joined with "|". Points
 * combines the sex code and event key the same way and scans that table's rows.
 */
using System.IO.Compression;
using System.Reflection;
using System.Text.RegularExpressions;
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Events;

namespace EvnoVik.Domain.Results;

/// <summary>
/// World Athletics scoring tables, read from a compressed resource embedded in
/// the build.
/// </summary>
public static partial class WaScoringTables
{
    /// <summary>The edition of the tables these values come from.</summary>
    public const string Edition = "WA Scoring Tables 2025";

    /// <summary>
    /// Lazy runs Load at most once; with the default thread-safety mode, an exception thrown by
    /// Load is cached and rethrown on every later access.
    /// </summary>
    private static readonly Lazy<Dictionary<string, Table>> Tables = new(Load);

    /// <summary>Event keys that have a WA table.</summary>
    public static IReadOnlyCollection<string> Keys => Tables.Value.Keys;

    /// <summary>
    /// WA table points for a performance, or null when the event has no WA table
    /// or the performance is not positive.  The first tabulated row whose
    /// performance the one reached equals or betters gives the points: times
    /// improve as they get lower, marks as they get higher.  A performance below
    /// every row scores 0.
    /// </summary>
    public static int? Points(string? eventKey, Sex sex, double performance)
    {
        // Null means "not scorable", which is distinct from 0, the result for a performance below
        // every row.
        if (eventKey is null || performance <= 0) return null;
        // Keys look like "W|100m"; any Sex other than Female or Male uses "X", so mixed relays
        // need "X" rows in the resource.
        if (!Tables.Value.TryGetValue($"{SexCode(sex)}|{eventKey}", out var table)) return null;
        // Rows are scanned in stored order and the first row reached wins. For example, with
        // lower-is-better values 9.46, 9.50, 9.55, a time of 9.52 fails the first two and scores
        // the third row's points.
        for (var row = 0; row < table.Points.Length; row++)
        {
            // The 1e-6 tolerance absorbs floating-point error, so a performance exactly equal to a
            // tabulated value counts as reaching it.
            if (table.LowerIsBetter ? performance <= table.Values[row] + 1e-6 : performance >= table.Values[row] - 1e-6)
                return table.Points[row];
        }
        return 0;
    }

    private static string SexCode(Sex sex) => sex switch
    {
        Sex.Female => "W",
        Sex.Male => "M",
        _ => "X"
    };

    /// <summary>
    /// The event key, or null when the discipline has no WA table.
    /// </summary>
    public static string? KeyOf(EventDefinition definition, Sex sex, bool indoor, string? ageClass = null, bool masters = false)
    {
        return KeyOf(definition.DisciplineType, definition.DistanceMetres, definition.Code,
            definition.Name, definition.OutsideStadium, sex, indoor, ageClass, masters);
    }

    /// <summary>
    /// The same key from values alone.
    /// </summary>
    public static string? KeyOf(DisciplineType type, int? distanceMetres, string code, string name,
        bool outsideStadium, Sex sex, bool indoor, string? ageClass = null, bool masters = false)
    {
        // Only throw keys (SP, DT, HT, JT), hurdle keys ending "mH" and steeplechase keys ending "
        // SC" are filtered further; every other key, or null, is returned as it is.
        var key = TableOf(type, distanceMetres, code, name, outsideStadium, sex, indoor);
        if (key is null || (key is not ("SP" or "DT" or "HT" or "JT") && !key.EndsWith("mH", StringComparison.Ordinal) && !key.EndsWith(" SC", StringComparison.Ordinal)))
            return key;

        // A throw or hurdle event whose implement weight or hurdle height is
        // named keeps its key.  Otherwise masters events, age classes of 18 and
        // under, the "V" and "N" classes, and the under-20 men's shot, discus,
        // hammer and sprint hurdles use other implements or heights, so they
        // get no table.
        var text = $"{code} {name}".ToLowerInvariant().Replace(',', '.');
        // A named weight or height has already been checked in TableOf against the standard for
        // the sex, so such a key stands whatever the age class.
        if (ImplementKilograms(text) is not null || HurdleCentimetres(text) is not null) return key;
        if (masters) return null;
        // With no usable age class, the key is kept.
        var entered = AgeClasses.Normalize(ageClass);
        if (entered is null) return key;
        // A null here means the class carries no under-age number, so only the "V" and "N" checks
        // below apply.
        var under = AgeClasses.UnderAge(entered);
        if (under is null)
        {
            return entered.ToUpperInvariant() is "V" or "N" ? null : key;
        }
        // For example, an under-18 class gives 18, which is 18 or less, so the result is null.
        if (under.Value <= 18) return null;
        // Only under-20 men lose these keys; their javelin and 400mH keep theirs, and under-20
        // women keep all keys.
        if (under.Value == 20 && sex == Sex.Male && key is "SP" or "DT" or "HT" or "110mH" or "60mH" or "50mH" or "55mH")
            return null;
        return key;
    }

    /// <summary>
    /// The table key from the discipline type, distance, code and name.  Road
    /// races and walks outside the stadium have road keys; indoor track races
    /// other than 50, 55, 60, 100 and 10000 metres have the short-track keys.
    /// A throw whose named implement weight, or a hurdle or steeplechase race
    /// whose named height, is not the standard one for the sex gets no key.
    /// </summary>
    private static string? TableOf(DisciplineType type, int? distanceMetres, string code, string name,
        bool outsideStadium, Sex sex, bool indoor)
    {
        // Commas become points so that a weight such as "7,26 kg" parses with the invariant
        // culture as 7.26.
        var text = $"{code} {name}".ToLowerInvariant().Replace(',', '.');
        var male = sex == Sex.Male;

        switch (type)
        {
            case DisciplineType.Relay:
                // The leg is the first three digits after "4x"; "4x1500" captures "150", which no
                // case below matches, so it yields null.
                var leg = RelayLeg().Match(text);
                if (!leg.Success || Has(text, "tõk", "hurdle", "rootsi", "swedish")) return null;
                var distance = leg.Groups[1].Value;
                // Mixed relays score only with 400 m legs.
                if (sex == Sex.Mixed) return distance == "400" ? indoor ? "4x400mix sh" : "4x400mix" : null;
                return (distance, indoor) switch
                {
                    ("100", false) => "4x100m",
                    ("200", true) => "4x200m sh",
                    ("200", false) => "4x200m",
                    ("400", true) => "4x400m sh",
                    ("400", false) => "4x400m",
                    _ => null
                };
            case DisciplineType.VerticalJump:
                // Pole vault is tested before high jump, and a bare code of PV or HJ is enough on
                // its own.
                if (Has(text, "teiv", "pole") || code.Trim().Equals("PV", StringComparison.OrdinalIgnoreCase)) return "PV";
                if (Has(text, "kõrgus", "korgus", "high") || code.Trim().Equals("HJ", StringComparison.OrdinalIgnoreCase)) return "HJ";
                return null;
            case DisciplineType.HorizontalJump:
                if (Has(text, "paigalt", "hoota", "standing")) return null;
                if (Has(text, "kolmik", "triple") || code.Trim().Equals("TJ", StringComparison.OrdinalIgnoreCase)) return "TJ";
                if (Has(text, "kaugus", "long") || code.Trim().Equals("LJ", StringComparison.OrdinalIgnoreCase)) return "LJ";
                return null;
            case DisciplineType.Throw:
                // Standing throws, ball throws and the weight throw have no table.
                if (Has(text, "paigalt", "hoota", "standing", "pall", "ball", "raskus", "weight")) return null;
                // Only an SP, DT, HT or JT result from this call is used; anything else yields
                // null.
                var implement = WmaAgeFactors.KeyOf(DisciplineType.Throw, distanceMetres, code, name, false);
                if (implement is not ("SP" or "DT" or "HT" or "JT")) return null;
                var expected = implement switch
                {
                    "SP" => male ? 7.26 : 4.0,
                    "DT" => male ? 2.0 : 1.0,
                    "HT" => male ? 7.26 : 4.0,
                    "JT" => male ? 0.8 : 0.6,
                    _ => 0.6,
                };
                // A named weight off the standard by more than a gram drops the key. For example,
                // "kuul 6 kg" for men gives 6 against 7.26, so null. A name with no weight keeps
                // the key.
                return ImplementKilograms(text) is { } kg && Math.Abs(kg - expected) > 0.001 ? null : implement;
            case DisciplineType.Track:
                // An explicit distance wins; otherwise the distance is read from the name.
                var metres = distanceMetres ?? DistanceInName(text);
                var onRoad = outsideStadium || EventDefinition.LooksOutsideStadium(code, name);
                if (Has(text, "kross", "cross", "murdmaa", "ekiden", "tunnijooks", "viimase")) return null;
                // Walk codes look like "20KW" or "3000W".
                if (Has(text, "käim", "kaim", "walk") || WalkCode().IsMatch(code.Trim().ToUpperInvariant()))
                {
                    // Half marathon is tested before marathon because "poolmaraton" and "half
                    // marathon" both contain the marathon words.
                    if (Has(text, "poolmaraton", "half")) return "road HMW";
                    if (Has(text, "maraton", "marathon")) return "road MarW";
                    // Road walks accept 21097 m as a half marathon; track walks have no such
                    // distance.
                    return onRoad
                        ? metres switch
                        {
                            3000 => "road 3kmW",
                            5000 => "road 5kmW",
                            10000 => "road 10kmW",
                            15000 => "road 15kmW",
                            20000 => "road 20kmW",
                            21097 => "road HMW",
                            30000 => "road 30kmW",
                            35000 => "road 35kmW",
                            42195 => "road MarW",
                            50000 => "road 50kmW",
                            _ => null
                        }
                        : metres switch
                        {
                            3000 => "3000mW",
                            5000 => "5000mW",
                            10000 => "10000mW",
                            15000 => "15000mW",
                            20000 => "20000mW",
                            30000 => "30000mW",
                            35000 => "35000mW",
                            50000 => "50000mW",
                            _ => null
                        };
                }

                // Hurdle codes look like "110MH" or "60H".
                if (Has(text, "tõkk", "tõke", "tokk", "hurdle") || HurdleCode().IsMatch(code.Trim().ToUpperInvariant()))
                {
                    // 110 m is men only and 100 m women only; other lengths serve both sexes.
                    var hurdleEvent = metres switch
                    {
                        50 => "50mH",
                        55 => "55mH",
                        60 => "60mH",
                        110 when male => "110mH",
                        100 when !male => "100mH",
                        300 => "300mH",
                        400 => "400mH",
                        _ => null
                    };
                    // Standard heights in centimetres: for 300 m and 400 m, 91.4 for men and 76.2
                    // for women; otherwise 106.7 and 83.8.
                    var expectedHeight = male ? metres is 300 or 400 ? 91.4 : 106.7 : metres is 300 or 400 ? 76.2 : 83.8;
                    // For example, "110m tõkked 99.1" for men gives 99.1 against 106.7, which is
                    // off by more than 0.05, so null.
                    return hurdleEvent is not null && HurdleCentimetres(text) is { } height && Math.Abs(height - expectedHeight) > 0.05 ? null : hurdleEvent;
                }

                if (Has(text, "takistus", "steeple") || code.Trim().ToUpperInvariant().EndsWith("SC", StringComparison.Ordinal))
                {
                    var steeple = metres switch
                    {
                        2000 => "2000m SC",
                        3000 => "3000m SC",
                        _ => null
                    };
                    // A named steeplechase barrier height must match 91.4 for men or 76.2 for
                    // women.
                    return steeple is not null && HurdleCentimetres(text) is { } height && Math.Abs(height - (male ? 91.4 : 76.2)) > 0.05 ? null : steeple;
                }

                if (onRoad || Has(text, "maantee", "poolmaraton", "maraton", "marathon"))
                {
                    if (Has(text, "poolmaraton", "half")) return "road HM";
                    if (Has(text, "maraton", "marathon")) return "road Marathon";
                    // Any "10" in the text picks the 10-mile key.
                    if (Has(text, "miil", "mile")) return Has(text, "10") ? "road 10 Miles" : "road Mile";
                    return metres switch
                    {
                        5000 => "road 5km",
                        10000 => "road 10km",
                        15000 => "road 15km",
                        16093 => "road 10 Miles",
                        20000 => "road 20km",
                        21097 => "road HM",
                        25000 => "road 25km",
                        30000 => "road 30km",
                        42195 => "road Marathon",
                        100000 => "road 100km",
                        _ => null
                    };
                }

                // "2 mile" is tested first because it also contains "mile".
                var trackKey = Has(text, "2 miil", "kahe miili", "2 mile") ? "2 Miles"
                    : Has(text, "miil", "mile") || metres == 1609 ? "Mile"
                    : metres switch
                    {
                        50 => "50m",
                        55 => "55m",
                        60 => "60m",
                        100 => "100m",
                        200 => "200m",
                        300 => "300m",
                        400 => "400m",
                        500 => "500m",
                        600 => "600m",
                        800 => "800m",
                        1000 => "1000m",
                        1500 => "1500m",
                        2000 => "2000m",
                        3000 => "3000m",
                        3219 => "2 Miles",
                        5000 => "5000m",
                        10000 => "10000m",
                        _ => null
                    };
                // Indoors, every key except 50, 55, 60, 100 and 10000 metres gets the short-track
                // " sh" suffix; for example, indoor 400 m becomes "400m sh".
                return trackKey is not null && indoor && trackKey is not ("50m" or "55m" or "60m" or "100m" or "10000m")
                    ? $"{trackKey} sh"
                    : trackKey;
            default:
                return null;
        }
    }

    /// <summary>
    /// Matches substrings with ordinal comparison, so "long" also matches inside longer words.
    /// </summary>
    private static bool Has(string text, params string[] words) => words.Any(text.Contains);

    /// <summary>
    /// Kilograms are tried first; grams are divided by 1000, so "500 g" gives 0.5.
    /// </summary>
    private static double? ImplementKilograms(string text) =>
        Kilograms().Match(text) is { Success: true } kg ? double.Parse(kg.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)
        : Grams().Match(text) is { Success: true } g ? double.Parse(g.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) / 1000
        : null;

    /// <summary>
    /// A height needs one decimal place after a hurdle or steeple word: "tõkked 106.7" gives 106.7,
    /// while "tõkked 106" gives null.
    /// </summary>
    private static double? HurdleCentimetres(string text) =>
        HurdleHeight().Match(text) is { Success: true } m ? double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : null;

    /// <summary>Distance in the name, where none was given.</summary>
    private static int? DistanceInName(string text)
    {
        // Kilometres are tried before metres; for example, "10 km" gives 10000.
        var kilometres = Kilometres().Match(text);
        if (kilometres.Success && double.TryParse(kilometres.Groups[1].Value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var km))
            return (int)Math.Round(km * 1000);
        var metres = Metres().Match(text);
        // Without a km or m figure in the name, the distance stays null and no distance case
        // matches.
        return metres.Success ? int.Parse(metres.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture) : null;
    }

    [GeneratedRegex(@"4\s*x\s*(\d{3})")]
    private static partial Regex RelayLeg();
    [GeneratedRegex(@"(\d+(?:\.\d+)?)\s*kg")]
    private static partial Regex Kilograms();
    /// <summary>
    /// The \b stops "g" from matching when it is followed by a letter.
    /// </summary>
    [GeneratedRegex(@"(\d{3,4})\s*g\b")]
    private static partial Regex Grams();
    [GeneratedRegex(@"(?:tõkk|tõke|tokk|hurdle|takistus|steeple)\D*?(\d{2,3}\.\d)")]
    private static partial Regex HurdleHeight();
    [GeneratedRegex(@"(\d+(?:\.\d+)?)\s*km")]
    private static partial Regex Kilometres();
    // Metres: a number not preceded by a digit or a point, and an "m" not
    // followed by a letter.
    [GeneratedRegex(@"(?<![\d.])(\d{2,5})\s*m(?![a-zõäöü])")]
    private static partial Regex Metres();
    [GeneratedRegex(@"^\d+K?W$")]
    private static partial Regex WalkCode();
    [GeneratedRegex(@"^\d+M?H$")]
    private static partial Regex HurdleCode();

    /// <summary>
    /// Each data line is "sex|event|points:value,points:value,…".
    /// </summary>
    private static Dictionary<string, Table> Load()
    {
        // The resource name must match exactly, or loading throws.
        using var stream = typeof(WaScoringTables).Assembly.GetManifestResourceStream("wa-scoring-tables-2025.csv.gz")
            ?? throw new InvalidOperationException("The WA scoring tables are missing from the build.");
        using var gzip = new GZipStream(stream, CompressionMode.Decompress);
        using var reader = new StreamReader(gzip);
        var tables = new Dictionary<string, Table>();

        while (reader.ReadLine() is { } line)
        {
            // Blank lines and lines starting with "#" are skipped.
            if (line.Length == 0 || line[0] == '#') continue;
            var fields = line.Split('|');
            var rows = fields[2].Split(',').Select(x => x.Split(':')).ToList();
            var points = rows.Select(x => int.Parse(x[0], System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            var values = rows.Select(x => double.Parse(x[1], System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            // Values rising from first to last row mark a lower-is-better (timed) table. A later
            // line with the same key replaces an earlier one.
            tables[$"{fields[0]}|{fields[1]}"] = new Table(points, values, values[0] < values[^1]);
        }
        return tables;
    }

    /// <summary>
    /// Points and Values are parallel arrays indexed by row.
    /// </summary>
    private sealed record Table(int[] Points, double[] Values, bool LowerIsBetter);
}
