using System.Text.RegularExpressions;
using EvnoVik.Domain.Athletes;

namespace EvnoVik.Domain.Events;

/// <summary>
/// The names a competition's age classes were entered under, and what each groups.
/// </summary>
public static partial class AgeClasses
{
    /// <summary>The standard youth age groups.</summary>
    public static readonly IReadOnlyList<string> Standard = new[] { "U14", "U16", "U18", "U20", "U23" };

    /// <summary>
    /// These are matched case-insensitively and are tried before the U pattern.
    /// </summary>
    private static readonly Dictionary<string, string> OldLetters = new(StringComparer.OrdinalIgnoreCase)
    {
        ["E"] = "U10",
        ["D"] = "U12",
        ["C"] = "U14",
        ["B"] = "U16",
        ["A"] = "U18",
        ["J"] = "U20",
    };

    /// <summary>U14, U-16, U18N and the like.</summary>
    [GeneratedRegex(@"^[Uu]\s*-?\s*(\d{1,2})\s*-?\s*[MNPTmnpt]?$")]
    private static partial Regex UClass();

    /// <summary>
    /// A sex letter and a combined-event code, such as MDEC, name no age.
    /// </summary>
    [GeneratedRegex(@"^[MFW](DEC|HEP|PEN|OCT|TRI)$", RegexOptions.IgnoreCase)]
    private static partial Regex CombinedCode();

    private static readonly Dictionary<string, string> SchoolClasses = new(StringComparer.OrdinalIgnoreCase)
    {
        ["V"] = "vanemad",
        ["N"] = "nooremad",
    };

    public static string Label(string ageClass)
    {
        // The school letters are looked up trimmed, while the other classes go on as given.
        var code = ageClass.Trim();
        if (SchoolClasses.TryGetValue(code, out var school))
        {
            return $"{code} ({school})";
        }

        // A start age becomes a five-year span, so 35 gives "35-39 (veteranid)". Anything else
        // comes back unchanged.
        return MastersClasses.GroupOfChoice(ageClass) is { } start ? $"{start}-{start + 4} (veteranid)" : ageClass;
    }

    /// <summary>The age class an OpenTrack page names, or null for one that names no age.</summary>
    public static string? FromOpenTrack(string? ageClass)
    {
        var code = ageClass?.Trim().ToUpperInvariant();
        // These are compared in upper case, so "women" gives null too. A null class gives null
        // through Normalize.
        return code is "M" or "N" or "W" or "SEN" or "MEN" or "WOMEN" ? null : Normalize(ageClass);
    }

    /// <summary>
    /// The group an old-system age class was given — an "N" at a youth championship is the U23 group.
    /// </summary>
    public static string? FromOldSystem(string? ageClass, string competitionName)
    {
        // Only a bare "N" is remapped. Elsewhere "N" is kept as "N".
        if (ageClass?.Trim().ToUpperInvariant() is "N" && IsNoorsoo(competitionName))
        {
            return "U23";
        }

        return Normalize(ageClass);
    }

    /// <summary>Whether a competition is a youth ("noorsoo") one or an Estonian championship.</summary>
    public static bool IsNoorsoo(string competitionName) =>
        competitionName.Contains("noorsoo", StringComparison.OrdinalIgnoreCase)
        || competitionName.Contains("N-klass", StringComparison.OrdinalIgnoreCase)
        || competitionName.Contains("Tšikini", StringComparison.OrdinalIgnoreCase)
        || (competitionName.Contains("Eesti", StringComparison.OrdinalIgnoreCase)
            && (competitionName.Contains("meistrivõistlus", StringComparison.OrdinalIgnoreCase)
                || ChampionshipWord().IsMatch(competitionName)));

    /// <summary>MV as a word of its own.</summary>
    [GeneratedRegex(@"\bMV\b")]
    private static partial Regex ChampionshipWord();

    /// <summary>The age class in the key the rest of the system reads — the letters A to E and J into U groups.</summary>
    /// <remarks>
    /// A combined-event code such as MDEC names no age and gives null.
    /// </remarks>
    public static string? Normalize(string? ageClass)
    {
        if (string.IsNullOrWhiteSpace(ageClass))
        {
            return null;
        }

        var code = ageClass.Trim();
        if (OldLetters.TryGetValue(code, out var group))
        {
            return group;
        }

        // Spaces, hyphens and a trailing letter are dropped, so "u-16 N" gives "U16".
        var match = UClass().Match(code);
        if (match is not null && match.Success)
        {
            return $"U{match.Groups[1].Value}";
        }

        // A class of any other form is kept, trimmed.
        return CombinedCode().IsMatch(code) ? null : code;
    }

    /// <summary>Whether an athlete was of the age a competition was held for.</summary>
    /// <remarks>
    /// An age class that names no age, or an athlete whose birth year is not known, is of it.
    /// </remarks>
    public static bool Allows(string? ageClass, int? birthYear, int year)
    {
        // Age is counted as the difference in years, not from the birthday. For a U16 in 2024, a
        // birth year of 2009 gives 15 and passes, while 2008 gives 16 and fails.
        return UnderAge(ageClass) is not { } under || birthYear is not { } born || year - born < under;
    }

    /// <summary>The group one was of in a competition held in a given year.</summary>
    public static string? GroupOf(int birthYear, int year) =>
        (year - birthYear) switch
        {
            <= 13 => "U14",
            <= 15 => "U16",
            <= 17 => "U18",
            <= 19 => "U20",
            <= 22 => "U23",
            _ => null,
        };

    /// <summary>The age a competition said its group was under — "U12", "U16", and so on.</summary>
    public static int? UnderAge(string? ageClass)
    {
        // The class is normalized first, so an old letter counts too: "B" gives 16.
        var normalized = Normalize(ageClass);
        var match = normalized is null ? null : UClass().Match(normalized);
        return match is not null && match.Success && int.TryParse(match.Groups[1].Value, out var age)
            ? age
            : null;
    }
}
