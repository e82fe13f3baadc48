using System.Text.RegularExpressions;

namespace EvnoVik.Domain.Athletes;

/// <summary>
/// A bib may be written with a suffix after a dash, for example "71593-M".
/// </summary>
public static partial class Bibs
{
    /// <summary>The number alone, when the writing carries a suffix.</summary>
    public static string Shown(string? bib)
    {
        // Null gives an empty string.
        if (bib is null)
            return string.Empty;

        var match = WithSex().Match(bib);
        // "71593 - M" gives "71593". Anything without a suffix of one to three letters, including
        // "71593-MIX", comes back unchanged and untrimmed.
        return match is { Success: true } ? match.Groups[1].Value : bib;
    }

    [GeneratedRegex(@"^\s*(\d+)\s*-\s*[A-Za-zÕÄÖÜõäöü]{1,3}\s*$")]
    private static partial Regex WithSex();
}
