using System.Text.RegularExpressions;

namespace EvnoVik.Domain.Athletes;

/// <summary>
/// What a club may be called where there is no room for the name in full.
/// </summary>
public static partial class ClubNames
{
    private static readonly Dictionary<string, string> Abbreviations =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Spordiklubi"] = "SK",
            ["Kergejõustikuklubi"] = "KJK",
            ["Spordiselts"] = "SS",
            ["Kergejõustikuselts"] = "KJS",
        };

    /// <summary>
    /// The name with the words Spordiklubi, Kergejõustikuklubi, Spordiselts and
    /// Kergejõustikuselts abbreviated. A name carrying none of them comes back
    /// as it was written.
    /// </summary>
    public static string? ShortOrNull(string? name) => name is null ? null : Short(name);
    /// <summary>
    /// Null or blank comes back as it was given. Double spaces are not collapsed here.
    /// </summary>
    public static string Short(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return name;

        // The lookup ignores case, so "SPORDIKLUBI", found by the case-blind pattern, still maps
        // to "SK".
        return Words().Replace(name, m => Abbreviations[m.Value]);
    }

    [GeneratedRegex(@"(?<!\p{L})(Spordiklubi|Kergejõustikuklubi|Spordiselts|Kergejõustikuselts)(?!\p{L})", RegexOptions.IgnoreCase)]
    private static partial Regex Words();
}
