/*
 * Builds example marks for input hints, choosing a sample time, distance or height from an event's
 * discipline and from the words or distance in its name. Message checks whether a hint is one of
 * the four generic constants and, if so, rewrites it around the value that For picks. For
 * lowercases the name and hands throws and races to Throw and Race, which use Has for matches at
 * the start of a word and Distance to read the metres.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace EvnoVik.Domain.Events;

/// <summary>
/// An example of what to enter for an event, matching its discipline and implement.
/// </summary>
public static partial class MarkExample
{
    /// <summary>The generic examples; <see cref="Message"/> swaps them for one that fits the event.</summary>
    public const string GenericDistance = "Enter a distance like 7.42 (metres) or 742 (centimetres).";

    public const string GenericTime = "Enter a time like 10.42 or 1:52.30.";

    public const string GenericBar = "Enter the bar height first, for example 2.05.";

    public const string GenericJumpOff = "Enter the jump-off starting height, for example 2.05.";

    /// <summary>Swaps the generic examples above for one that fits the event.</summary>
    public static string Message(string message, DisciplineType discipline, string eventName)
    {
        var example = For(discipline, eventName);

        // Matching is by exact text against the constants; any other message is returned
        // unchanged, though For has still run first.
        return message switch
        {
            GenericDistance => $"Enter a mark like {example} (metres).",
            GenericTime     => $"Enter a time like {example}.",
            GenericBar      => $"Enter the bar height first, for example {example}.",
            GenericJumpOff  => $"Enter the jump-off starting height, for example {example}.",
            _               => message,
        };
    }

    public static string For(DisciplineType discipline, string eventName)
    {
        // eventName must not be null, since ToLowerInvariant is called on it.
        var name = eventName.ToLowerInvariant();

        return discipline switch
        {
            DisciplineType.Throw            => Throw(name),
            DisciplineType.HorizontalJump   => Has(name, "kolmik", "triple") ? "13.20" : "6.45",
            DisciplineType.VerticalJump     => Has(name, "teivas", "teiva", "pole") ? "4.20" : "1.85",
            DisciplineType.Track or DisciplineType.Relay => Race(discipline, name),
            _                               => "10.42",
        };
    }

    /// <summary>
    /// The checks run top to bottom and the first stem found wins; a name matching none gets the
    /// same example as the second branch.
    /// </summary>
    private static string Throw(string name) => Has(name, "kuul", "shot")
        ? "13.50"
        : Has(name, "ketas", "ketta", "discus") ? "45.20"
        : Has(name, "oda", "javelin") ? "58.40"
        : Has(name, "vasar", "hammer") ? "55.30"
        : Has(name, "raskus", "weight") ? "15.20"
        : Has(name, "pall", "ball", "vortex", "turbo") ? "35.60"
        : "45.20";

    private static string Race(DisciplineType discipline, string name)
    {
        // This takes the last run of two to five digits followed by m in the name, so 4x100m reads
        // 100; with no match the distance stays 0.
        var distance = Distance().Match(name) is { Success: true } match
                       && int.TryParse(match.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var metres)
            ? metres
            : 0;

        if (discipline == DisciplineType.Relay)
        {
            // Relays under 1000 m get the short example unless the name contains x400 or x 400:
            // 4x100m gives 45.80 and 4x400m gives 3:25.40.
            return distance < 1000 && !name.Contains("x400", StringComparison.Ordinal) && !name.Contains("x 400", StringComparison.Ordinal)
                ? "45.80"
                : "3:25.40";
        }

        // Worked through the bands: 60 m gives 7.45, 100 m gives 11.42, 1500 m gives 4:12.40, and
        // anything above 5000 m gives 34:10.20.
        return distance switch
        {
            <= 0    => "10.42",
            <= 60   => "7.45",
            <= 110  => "11.42",
            <= 200  => "23.45",
            <= 400  => "52.30",
            <= 800  => "2:05.30",
            <= 1500 => "4:12.40",
            <= 3000 => "9:15.20",
            <= 5000 => "16:20.45",
            _       => "34:10.20",
        };
    }

    /// <summary>
    /// A stem counts only at the start of the name or right after a non-letter, so it matches the
    /// start of a word but not the middle of one.
    /// </summary>
    private static bool Has(string name, params string[] starts) => starts.Any(s => Regex.IsMatch(name, "(^|[^\\p{L}])" + Regex.Escape(s)));

    [GeneratedRegex(@"(\d{2,5})\s?m\b(?!.*\d\s?m\b)")]
    private static partial Regex Distance();
}
