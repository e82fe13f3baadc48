using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Records;

/// <summary>A line of the TV-10 best list: the category, the event, the result, the athlete,
/// and when and where it was set.</summary>
public sealed class Tv10Best : Entity
{
    /// <summary>PV, TV, PN or TN — see <see cref="Tv10Lists.Categories"/>.</summary>
    public string Category { get; private set; } = string.Empty;

    /// <summary>One of <see cref="Tv10Lists.Events"/>.</summary>
    public string Event { get; private set; } = string.Empty;

    /// <summary>Whether the result was wind-aided.</summary>
    public bool WindAided { get; private set; }

    /// <summary>The result as written ("6.82*i", "10.21", "15,48").</summary>
    public string Result { get; private set; } = string.Empty;

    /// <summary>The result as one number, for sorting (see <see cref="Tv10Lists.SortValue"/>).</summary>
    public double SortValue { get; private set; }

    public string AthleteName { get; private set; } = string.Empty;

    /// <summary>The athlete's year of birth as written — not parsed.</summary>
    public string? Born { get; private set; }

    /// <summary>The athlete's school, as written.</summary>
    public string? School { get; private set; }

    /// <summary>The place of the meeting, as written.</summary>
    public string? Venue { get; private set; }

    /// <summary>The date of the meeting, as written ("DD.MM.YYYY" or "DD.MM").</summary>
    public string? Date { get; private set; }

    private Tv10Best() { }

    public Tv10Best(Guid id, string category, string @event, bool windAided, string result, string athleteName,
        string? born, string? school, string? venue, string? date)
    {
        // Category and event are checked and stored as given, without trimming.
        if (!Tv10Lists.Categories.ContainsKey(category))
            throw new DomainException($"A TV-10 class is PV, TV, PN or TN, not '{category}'.");
        if (!Tv10Lists.Events.Contains(@event)) throw new DomainException($"'{@event}' is not a TV-10 event.");
        // The result is trimmed before its sort value is read.
        Id = id; Category = category; Event = @event; WindAided = windAided; Result = result.Trim();
        // An unreadable result throws, so no line exists without a SortValue.
        SortValue = Tv10Lists.SortValue(@event, Result)
            ?? throw new DomainException($"The result '{result}' cannot be read.");
        // The athlete's name is trimmed but not checked for being empty.
        AthleteName = athleteName.Trim();
        // Blank optional fields are stored as null.
        Born = Blank(born);
        School = Blank(school);
        Venue = Blank(venue);
        Date = Blank(date);
    }

    private static string? Blank(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
}
