using System.Text.RegularExpressions;

namespace EvnoVik.Domain.Format;

/// <summary>Compiled-Regex source generators for the spec-text patterns shared across Domain: the
/// <see cref="GeneratedRegexAttribute"/> partials below produce their implementation at build
/// time, so no pattern runs interpreted or pays a first-use compile.</summary>
public static partial class SpecPattern
{
    /// <summary>
    /// The first digits after the keyword must be the height with a dot: "hurdle 91.4" matches,
    /// "91,4" does not.
    /// </summary>
    [GeneratedRegex("(?:tõkk|tõke|hurdle|takistus|steeple)\\D*?(\\d{2,3}\\.\\d)")]
    internal static partial Regex HurdleRegex();

    [GeneratedRegex("(\\d{3,4})\\s*g\\b")]
    internal static partial Regex GramRegex();

    [GeneratedRegex("(\\d+(?:[.,]\\d+)?)\\s*km")]
    internal static partial Regex DecimalKilometerRegex();

    /// <summary>
    /// Dot decimal only, unlike DecimalKilometerRegex.
    /// </summary>
    [GeneratedRegex("(\\d+(?:\\.\\d+)?)\\s*km")]
    internal static partial Regex KilometerRegex();

    /// <summary>
    /// The lookbehind stops a match inside "2.500 m"; the lookahead skips "min" and "mm".
    /// </summary>
    [GeneratedRegex("(?<![\\d.])(\\d{2,5})\\s*m(?![a-zõäöü])")]
    internal static partial Regex MeterRegex();

    [GeneratedRegex("(\\d+(?:\\.\\d+)?)\\s*kg")]
    internal static partial Regex KilogramRegex();

    [GeneratedRegex("^\\d+K?W$")]
    internal static partial Regex WalkCodeRegex();

    [GeneratedRegex("^\\d+M?H$")]
    internal static partial Regex HurdleCodeRegex();
}
