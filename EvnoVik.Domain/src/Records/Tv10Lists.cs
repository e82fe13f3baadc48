namespace EvnoVik.Domain.Records;

using System.Globalization;
using System.Text.RegularExpressions;
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Events;

/// <summary>
/// The event and category names that TV10 uses in its ranking lists.
/// </summary>
public static class Tv10Lists
{
    /// <summary>
    /// Each name must match a list entry exactly, since HasWind and IsTime compare with ==.
    /// </summary>
    public const string Sprint = "60 m jooks";
    public const string Run1000 = "1000 m jooks";
    public const string Hurdles5 = "60 m tõkkejooks 5 tõket";
    public const string Hurdles6 = "60 m tõkkejooks 6 tõket";
    public const string HighJump = "Kõrgushüpe";
    public const string PoleVault = "Teivashüpe";
    public const string LongJump = "Kaugushüpe";
    public const string Shot4 = "Kuulitõuge 4 kg";
    public const string Shot3 = "Kuulitõuge 3 kg";
    public const string Discus1 = "Kettaheide 1 kg";
    public const string Discus075 = "Kettaheide 0,75kg";
    public const string Ball = "Pallivise 150 g";
    public const string NineOld = "Üheksavõistlus (vana punktitabel)";
    public const string NineNew = "Üheksavõistlus (uus punktitabel)";

    /// <summary>The seconds added to a hand-timed short race to compare it with an electronic time.</summary>
    public const double HandTimeAddition = 0.24;

    /// <summary>
    /// The keys are the codes CategoryOf returns.
    /// </summary>
    public static IReadOnlyDictionary<string, string> Categories { get; } =
        new Dictionary<string, string>
        {
            ["PV"] = "Poisid vanemad",
            ["TV"] = "Tüdrukud vanemad",
            ["PN"] = "Poisid nooremad",
            ["TN"] = "Tüdrukud nooremad",
        };

    public static IReadOnlyList<string> Events { get; } =
    [
        Sprint,
        Run1000,
        Hurdles5,
        Hurdles6,
        HighJump,
        PoleVault,
        LongJump,
        Shot4,
        Shot3,
        Discus1,
        Discus075,
        Ball,
        NineOld,
        NineNew,
    ];

    /// <summary>The events whose measured wind TV10 lists — a long jump, a sprint, a hurdle race.</summary>
    public static bool HasWind(string @event) =>
        @event == Sprint || @event == Hurdles5 || @event == Hurdles6 || @event == LongJump;

    /// <summary>The events whose result is a time.</summary>
    public static bool IsTime(string @event) =>
        @event == Sprint || @event == Run1000 || @event == Hurdles5 || @event == Hurdles6;

    /// <summary>
    /// These are the only events that get HandTimeAddition. A 1000 m time is never adjusted.
    /// </summary>
    private static bool IsShortRace(string @event) =>
        @event == Sprint || @event == Hurdles5 || @event == Hurdles6;

    /// <summary>A performance as a sort key within the event's list — the smaller the better.</summary>
    /// <remarks>
    /// A distance, a height or points are negated so that they sort the same way as a time; a
    /// hand-timed short race gets <see cref="HandTimeAddition"/>. A result that cannot be read gives null.
    /// </remarks>
    public static double? SortValue(string @event, string result)
    {
        // The first form is anchored only at the start, so text after the fraction, such as a wind
        // reading, is ignored. For example, "46,75 (+1,2)" reads as 46.75.
        var match = Number.Match(result);
        if (!match.Success)
        {
            return null;
        }

        // A bare whole number is points and is negated, so "5600" gives -5600.
        if (match.Groups[4].Success)
        {
            return -double.Parse(match.Groups[4].Value, CultureInfo.InvariantCulture);
        }

        var minutes = match.Groups[1].Success ? int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : 0;
        var fraction = match.Groups[3].Value;
        // The fraction is rejoined with a point so that comma and point both parse. For example,
        // "3:01.18" gives 181.18 seconds.
        var seconds = minutes * 60 + double.Parse(match.Groups[2].Value + "." + fraction, CultureInfo.InvariantCulture);

        // A distance or height such as "5,12" gives -5.12, so a longer mark sorts first.
        if (!IsTime(@event))
        {
            return -seconds;
        }

        // A one-digit fraction marks a hand time. For example, "7.8" in the 60 m gives 8.04.
        // Rounding keeps the sum at hundredths.
        return IsShortRace(@event) && fraction.Length == 1
            ? Math.Round(seconds + HandTimeAddition, 2)
            : seconds;
    }

    /// <summary>
    /// Only a signed reading with one decimal in parentheses counts. For example, "7,45 (+1,3)"
    /// gives 1.3. A reading with two decimals, or none at all, gives null.
    /// </summary>
    public static decimal? WindOf(string result)
    {
        var match = Regex.Match(result, @"\(([+-]?\d+[.,]\d)\)");
        return match.Success
            ? decimal.Parse(match.Groups[1].Value.Replace(',', '.'), CultureInfo.InvariantCulture)
            : null;
    }

    /// <summary>
    /// Only "V" and "N", trimmed and in either case, give a category. Any other class or sex gives
    /// null.
    /// </summary>
    public static string? CategoryOf(Sex sex, string? ageClass)
    {
        var older = string.Equals(ageClass?.Trim(), "V", StringComparison.OrdinalIgnoreCase);
        var younger = string.Equals(ageClass?.Trim(), "N", StringComparison.OrdinalIgnoreCase);

        return sex switch
        {
            Sex.Male when older => "PV",
            Sex.Male when younger => "PN",
            Sex.Female when older => "TV",
            Sex.Female when younger => "TN",
            _ => null,
        };
    }

    /// <summary>The list an entry is judged in, from the event's discipline and what it is called.</summary>
    public static string? EventOf(DisciplineType discipline, string code, string definitionName, string eventName)
    {
        // All three names are searched together with spaces removed, so "60 m" and "60m" both
        // match.
        var text = $"{code} {definitionName} {eventName}".ToLowerInvariant().Replace(" ", string.Empty);
        bool contains(params string[] words) => words.Any(text.Contains);

        switch (discipline)
        {
            case DisciplineType.Track:
                // Hurdles are tested before the sprint because "60mh" and "60mtõkkejooks" contain
                // "60m".
                if (contains("tõke", "tõkk", "toke", "tokk", "hurdle", "60mh"))
                {
                    // Any hurdle race that doesn't name six hurdles goes to the 5-hurdle list.
                    return contains("6tõket", "6toket") ? Hurdles6 : Hurdles5;
                }

                if (contains("1000m"))
                {
                    return Run1000;
                }

                // "600m" contains "60m", so it has to be excluded.
                if (contains("60m") && !contains("600m"))
                {
                    return Sprint;
                }

                return null;
            case DisciplineType.VerticalJump:
                return contains("teivas", "pole") ? PoleVault : contains("kõrgus", "korgus", "high") ? HighJump : null;
            case DisciplineType.HorizontalJump:
                return contains("kaugus", "long") ? LongJump : null;
            case DisciplineType.Throw:
                if (contains("kuul", "shot"))
                {
                    // A shot put that doesn't name 4 kg goes to the 3 kg list.
                    return contains("4kg") ? Shot4 : Shot3;
                }

                if (contains("ketas", "kettaheide", "discus"))
                {
                    // Only a 1 kg mention with no 0.75 gives the 1 kg list. Anything else goes to
                    // 0.75 kg.
                    return contains("1kg") && !contains("0,75", "0.75") ? Discus1 : Discus075;
                }

                return contains("pall", "ball") ? Ball : null;
            case DisciplineType.Combined:
                // Every nine-event entry goes to the new-table list. NineOld is never returned
                // here.
                return contains("üheksa", "uheksa") ? NineNew : null;
            default:
                return null;
        }
    }

    /// <summary>3:01.18 or 46,75 — minutes, seconds and fraction — or a whole number of points.</summary>
    private static readonly Regex Number = new(
        @"^\s*(?:(\d+):)?(\d+)[.,](\d+)|^\s*(\d+)\s*$",
        RegexOptions.Compiled);
}
