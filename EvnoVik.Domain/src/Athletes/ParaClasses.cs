using System.CodeDom.Compiler;
using System.Text.RegularExpressions;
using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Athletes;

/// <summary>
/// A para athlete's sport class(es) — <c>T44</c> or <c>F42</c>, or both at once (<c>T35/F35</c>), the
/// way the results are written. A multi-class event draws for a range (<c>T35-T38</c>).
/// </summary>
public static partial class ParaClasses
{
    /// <summary>The classes of one athlete, normalised (upper case, T/F and two digits, joined by a slash, duplicates dropped), or null if there are none.</summary>
    public static string? Normalize(string? classes)
    {
        if (string.IsNullOrWhiteSpace(classes))
        {
            return null;
        }

        // Upper-casing comes before Distinct, so "t44, T44" keeps one part. "t35 ; f35" becomes
        // "T35/F35".
        var parts = Separator().Split(classes.Trim().ToUpperInvariant())
            .Where(x => x.Length > 0)
            .Distinct()
            .ToList();
        // One bad part rejects the whole input; nothing is partly kept.
        if (parts.Any(x => !One().IsMatch(x)))
        {
            throw new DomainException("A sport class is written like T44 or F44 (T44/F44 for both).");
        }

        return string.Join("/", parts);
    }

    /// <summary>True for a sport class or a range of them — <c>T44</c> or <c>T12-T20</c>.</summary>
    public static bool IsSportClass(string? text) => text is not null && Range().IsMatch(text.Trim().ToUpperInvariant());

    /// <summary>Whether one of an athlete's classes falls within the event's wanted class or range.</summary>
    public static bool Matches(string? athleteClasses, string wanted)
    {
        if (string.IsNullOrWhiteSpace(athleteClasses))
        {
            return false;
        }

        var match = Range().Match(wanted.Trim().ToUpperInvariant());
        if (!match.Success)
        {
            return false;
        }

        // "T35-T38" gives 35 to 38, "T35-38" is accepted too, and a single "T44" gives 44 to 44.
        var low = int.Parse(match.Groups[2].Value);
        var high = match.Groups[3].Success ? int.Parse(match.Groups[3].Value) : low;
        // Only the digits are compared; the T or F letter on either side is ignored. This expects
        // the athlete's classes in Normalize's form, each part a letter then digits.
        return athleteClasses.Split('/').Any(c => int.TryParse(c[1..], out var n) && n >= low && n <= high);
    }

    [GeneratedRegex(@"[\s,/;]+")]
    private static partial Regex Separator();

    [GeneratedRegex(@"^[TF]\d{2}$")]
    private static partial Regex One();

    [GeneratedRegex(@"^([TF])(\d{2})(?:-(?:[TF])?(\d{2}))?$")]
    private static partial Regex Range();
}
