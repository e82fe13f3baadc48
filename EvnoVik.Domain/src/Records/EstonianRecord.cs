using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Records;

/// <summary>A line of the Estonian record list: the event as the list writes it ("100 m",
/// "60 m tj"), the mark, and when and where it was set. The marks are kept as written.</summary>
public sealed class EstonianRecord : Entity
{
    /// <summary>U20 or U18 — the record of an age group; absent for the senior list.</summary>
    public string? AgeClass { get; private set; }

    /// <summary>Whether the line is of the short-track (indoor) list.</summary>
    public bool ShortTrack { get; private set; }

    public Sex Sex { get; private set; }

    /// <summary>The position of the line in the list.</summary>
    public int Position { get; private set; }

    /// <summary>The event as the list writes it ("100 m", "400 m tj", "Teivashüpe").</summary>
    public string Event { get; private set; } = string.Empty;

    /// <summary>The mark as it is — free ("13.43 i", "10:27,4", "7914").</summary>
    public string Mark { get; private set; } = string.Empty;

    /// <summary>The wind as the list writes it ("+2,4") — null when there is none.</summary>
    public string? Wind { get; private set; }

    public string? Holder { get; private set; }

    /// <summary>The birth as the list has it — null for the lines without one.</summary>
    public string? Born { get; private set; }

    public string? Place { get; private set; }

    /// <summary>The date as the list has it, free ("12.08.2017" or "8. märts 2020").</summary>
    public string? Date { get; private set; }

    /// <summary>The notes of the line — Kinnitamisel, limiit=7.85, Eelmine rekord 27.56.</summary>
    public string? Note { get; private set; }

    private EstonianRecord() { }

    public EstonianRecord(Guid id, string? ageClass, bool shortTrack, Sex sex, int position, string @event,
        string mark, string? wind, string? holder, string? born, string? place, string? date, string? note)
    {
        // Only the mark is required. Position is taken as given.
        if (string.IsNullOrWhiteSpace(mark)) throw new DomainException("A record needs its mark.");
        // Event and mark are only trimmed, never rewritten; reading them into codes and plain
        // marks is done elsewhere.
        Id = id; AgeClass = Blank(ageClass); Born = Blank(born); ShortTrack = shortTrack; Sex = sex; Position = position; Event = @event.Trim(); Mark = mark.Trim();
        // Optional fields that are blank become null, so empty and missing look the same.
        Wind = Blank(wind); Holder = Blank(holder); Place = Blank(place); Date = Blank(date); Note = Blank(note);
    }

    /// <summary>
    /// Whitespace-only text counts as missing. Anything else is trimmed.
    /// </summary>
    private static string? Blank(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
}
