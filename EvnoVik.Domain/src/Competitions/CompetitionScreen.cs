using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Competitions;

/// <summary>
/// A screen — arvutitabloo — of the competition: a name, and what is on it.
/// </summary>
public sealed class CompetitionScreen : Entity
{
    public Guid CompetitionId { get; private set; }

    /// <summary>The name the screen carries in its web address, one to thirty letters or digits.</summary>
    public string Name { get; private set; } = string.Empty;

    public ScreenMode Mode { get; private set; }

    /// <summary>The chosen event (a team's ranking), if the content has one.</summary>
    public Guid? TargetId { get; private set; }

    public int? Round { get; private set; }

    public int? Heat { get; private set; }

    /// <summary>Free text of a plain screen (a message, a sponsor).</summary>
    public string? Text { get; private set; }

    /// <summary>Lines a board shows (three to forty).</summary>
    public int? Lines { get; private set; }

    public int? Seconds { get; private set; }

    /// <summary>The name checked and made lower-case: the same screen whatever the form wrote down.</summary>
    public static string CleanName(string name)
    {
        // Characters other than letters, digits and hyphens are dropped, not refused, and the
        // length is checked after that. For example, " Tablo 1! " becomes "tablo1".
        // char.IsLetterOrDigit also keeps non-ASCII letters, and the 1 to 30 length rule applies
        // to the result.
        var clean = new string((name ?? string.Empty).Trim().ToLowerInvariant()
            .Where(c => char.IsLetterOrDigit(c) || c == '-').ToArray());
        if (clean.Length is 0 or > 30)
            throw new DomainException("The name of a screen is 1 to 30 letters or digits (for example led or tabloo1).");
        return clean;
    }

    public void Show(ScreenMode mode, Guid? targetId, int? round, int? heat, string? text,
        int? lines, int? seconds)
    {
        // This relies on the enum order: every mode from Event to Team inclusive needs a target.
        if (mode is >= ScreenMode.Event and <= ScreenMode.Team && !targetId.HasValue)
            throw new DomainException(mode == ScreenMode.Team ? "Choose the team ranking." : "Choose the event.");
        // "is not >= 1" also refuses a null heat.
        if (mode == ScreenMode.Heat && heat is not >= 1)
            throw new DomainException("Choose the heat or group.");
        var t = string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        if (t is { Length: > 300 })
            throw new DomainException("The text is at most 300 characters.");
        // Null lines or seconds pass, and only a given value is range-checked.
        if (lines is < 3 or > 40)
            throw new DomainException("The lines of a board are from 3 to 40.");
        if (seconds is < 2 or > 120)
            throw new DomainException("The seconds are from 2 to 120.");
        Mode = mode;
        TargetId = targetId;
        // A round below 1 is stored as null rather than refused.
        Round = round is >= 1 ? round : null;
        // The heat is kept only in Heat mode, and any other mode drops it.
        Heat = mode == ScreenMode.Heat ? heat : null;
        Text = t;
        Lines = lines;
        Seconds = seconds;
    }

    private CompetitionScreen() { }

    public CompetitionScreen(Guid id, Guid competitionId, string name)
    {
        Id = id;
        CompetitionId = competitionId;
        Name = CleanName(name);
        // A new screen starts in Follow mode with no target, round, heat or text.
        Mode = ScreenMode.Follow;
    }
}
