namespace EvnoVik.Domain.Athletes;

/// <summary>
/// The masters age class of an athlete: the sex letter plus the lower bound of the five-year
/// age group the athlete is in on a given day, from 35 years on. A missing birth date answers
/// no class at all.
/// </summary>
public static class MastersClasses
{
    /// <summary>MASTERS = 35: the first age group of the class.</summary>
    public const int FirstAge = 35;

    /// <summary>
    /// The age completed on <paramref name="day"/> without walking the calendar.
    /// </summary>
    public static int Age(DateOnly born, DateOnly day)
    {
        // This is the year difference, one too high until the birthday comes round in the day's
        // year.
        var age = day.Year - born.Year;
        // Born 1980-06-15: on 2025-06-14 the age is 44, and on 2025-06-15 it is 45. Someone born
        // on 29 February turns a year older on 1 March in non-leap years.
        return day.Month < born.Month || (day.Month == born.Month && day.Day < born.Day) ? age - 1 : age;
    }

    /// <summary>
    /// The letter of <paramref name="sex"/> (M or N)
    /// plus the lower bound of the five-year group the athlete is in on <paramref name="day"/>,
    /// e.g. <c>N60</c> — <c>null</c> below <see cref="FirstAge"/>, without a birth date, or when the
    /// event is not sex specific (there is no such thing as a mixed age class).
    /// </summary>
    public static string? Of(Sex sex, DateOnly? born, DateOnly day)
    {
        // A mixed event has no age class, so it answers null even with a birth date.
        if (born is not { } from || sex == Sex.Mixed)
        {
            return null;
        }

        // Groups round down to five years: 44 gives 40 and 47 gives 45, so a woman of 62 is N60.
        var age = Age(from, day);
        return age < FirstAge
            ? null
            : $"{(sex == Sex.Male ? 'M' : 'N')}{age / 5 * 5}";
    }

    /// <summary>The bound of a stored choice, <c>null</c> when the choice is not an age class at all.</summary>
    public static int? GroupOfChoice(string? choice) =>
        choice is { Length: >= 4 }
        && choice.StartsWith("MS", StringComparison.OrdinalIgnoreCase)
        && int.TryParse(choice[2..], out var group)
        && group >= FirstAge
            ? group
            : null;
}
