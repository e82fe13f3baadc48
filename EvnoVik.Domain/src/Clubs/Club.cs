using System.Text.RegularExpressions;
using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Clubs;

/// <summary>
/// A club as the organiser's office names it.
/// </summary>
public sealed class Club : Entity
{
    public string ExternalId { get; private set; }
    public string Code { get; private set; } = string.Empty;
    public string Name { get; private set; } = string.Empty;

    /// <summary>
    /// The operator wrote this name down, by hand.
    /// </summary>
    public bool NameIsManual { get; private set; }

    /// <summary>
    /// That this club is a school - guessed from its name when the club is
    /// made, and settable by the operator.
    /// </summary>
    public bool IsSchool { get; private set; }

    /// <summary>Whether the operator called the club a school.</summary>
    public void SetIsSchool(bool school) => IsSchool = school;

    /// <summary>
    /// School words match in any case, and a lone "G", "PK" or "KK" also counts. Any club word
    /// cancels the match, so "Keskkooli Spordiklubi" is not a school. "ülikool" counts only at the
    /// end of the name.
    /// </summary>
    public static bool LooksLikeSchool(string name) =>
        Regex.IsMatch(name,
            @"(gümn|põhikool|keskkool|reaalkool|algkool|erakool|lütseum|lyceum|kolleegium|\bkool\b|\bG\b|\bPK\b|\bKK\b|\bGü\b|LA-PK|ülikool$)",
            RegexOptions.IgnoreCase)
        && !Regex.IsMatch(name, @"(spordikool|spordiklubi|klubi|\bSK\b|kergejõustik|akadeemiline)", RegexOptions.IgnoreCase);

    private Club() { }

    /// <summary>
    /// IsSchool is guessed once, from the trimmed name. Rename neither guesses again nor undoes the
    /// operator's choice.
    /// </summary>
    public Club(Guid id, string code, string name, string? externalId = null)
    {
        if (string.IsNullOrWhiteSpace(code))
            throw new DomainException("Club code is required.");
        if (string.IsNullOrWhiteSpace(name))
            throw new DomainException("Club name is required.");

        Id = id;
        Code = code.Trim();
        Name = name.Trim();
        // A blank id is kept as null, so readers of ExternalId must allow for null.
        ExternalId = string.IsNullOrWhiteSpace(externalId) ? null! : externalId.Trim();
        IsSchool = LooksLikeSchool(Name);
    }

    /// <summary>
    /// The manual flag defaults to false, so a rename that omits it clears NameIsManual.
    /// </summary>
    public void Rename(string name, bool manual = false)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new DomainException("Club name is required.");
        Name = name.Trim();
        NameIsManual = manual;
    }

    public void SetExternalId(string? externalId) =>
        ExternalId = string.IsNullOrWhiteSpace(externalId) ? null! : externalId.Trim();
}

/// <summary>
/// A club written the way the results sheets and the team ranking write it:
/// <c>Spordiklubi</c> - <c>SK</c>, <c>Gümnaasium</c> - <c>G</c>,
/// <c>Keskkool</c> - <c>KK</c>.
/// </summary>
public static partial class ClubNames
{
    // the order decides what is shortened first, so "Humanitaar" gymnasiums
    // are not shortened into ordinary ones
    private static readonly (Regex Word, string Short)[] Words =
    [
        (Word("Humanitaargümn(aasium|\\.)"), "HG"),
        (Word("Ühisgümn(aasium|\\.)"), "ÜG"),
        (Word("Gümn(aasium|\\.)"), "G"),
        (Word("Kergejõustikuklubi"), "KJK"),
        (Word("Kergejõustikukool"), "KJ kool"),
        (Word("Spordiklubi"), "SK"),
        (Word("Spordikool"), "SpK"),
        (Word("Keskkool"), "KK"),
        (Word("Põhikool"), "PK"),
        (Word("Algkool"), "AK"),
        (Word("Reaalkool"), "RK"),
    ];

    /// <summary>
    /// Letter lookarounds are used instead of \b, so only whole words are shortened. "Spordiklubis"
    /// stays as it is.
    /// </summary>
    private static Regex Word(string word) => new(
        @"(?<![\p{L}])" + word + @"(?![\p{L}])",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// Each rule runs over the output of the one before. A null or blank name gives an empty
    /// string.
    /// </summary>
    public static string Short(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return string.Empty;

        var value = name.Trim();
        foreach (var (word, text) in Words)
            value = word.Replace(value, text);

        // Only runs of two or more whitespace characters collapse into one space. A single tab
        // stays.
        return Spaces().Replace(value, " ").Trim();
    }

    [GeneratedRegex(@"\s{2,}")]
    private static partial Regex Spaces();
}
