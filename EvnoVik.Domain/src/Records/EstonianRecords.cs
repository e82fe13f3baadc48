using System.Text.RegularExpressions;
using EvnoVik.Domain.Athletes;

namespace EvnoVik.Domain.Records;

/// <summary>Reading a line of the Estonian record list: the kind of record, the event code and
/// the plain mark.</summary>
public static class EstonianRecords
{
    /// <summary>"NR" for the list itself, "U20 NR" for an age group's.</summary>
    public static string KindOf(string? ageClass)
        => ageClass is null ? "NR" : ageClass + " NR";

    /// <summary>The event code of the line's event, or null when the event is not one of the
    /// known ones. "100 m", "60 m tj", "Kõrgushüpe"...</summary>
    public static string? CodeOf(string @event, Sex sex)
    {
        // Lower-casing and removing all whitespace make "100 m", "100m" and "100 M" the same name.
        // "60 m tj" becomes "60mtj".
        var name = Regex.Replace(@event.ToLowerInvariant(), @"\s+", string.Empty);
        // A plain metre distance gets a code only if it is in the list below. "150 m", for
        // example, gives null.
        var metric = Regex.Match(name, @"^(\d+)m$");
        if (metric.Success)
            return metric.Groups[1].Value is "60" or "100" or "200" or "300" or "400" or "600" or "800" or "1000" or "1500" or "3000" or "5000" or "10000"
                ? metric.Groups[1].Value : null;
        // Names are matched after lower-casing and whitespace removal, so each key here has no
        // spaces.
        return name switch
        {
            "60mtj" => "60H", "80mtj" => "80H", "100mtj" => "100H", "110mtj" => "110H", "400mtj" => "400H",
            "3000mtak" => "3000SC", "3000mkäimine" => "3000W", "5000mkäimine" => "5000W", "10000mkäimine" => "10000W",
            "kõrgushüpe" => "HJ", "teivashüpe" => "PV", "kaugushüpe" => "LJ", "kolmikhüpe" => "TJ", "kuulitõuge" => "SP",
            "kettaheide" => "DT", "vasaraheide" => "HT", "odavise" => "JT",
            "5-võistlus" => "PEN", "7-võistlus" => "HEP", "10-võistlus" => "DEC",
            "4x100m" => "4x100", "4x400m" => "4x400",
            _ => null,
        };
    }

    /// <summary>The mark as the comparisons read it — "8.05", "10:27.4", a combined-events total —
    /// or null when the mark is not a plain number or is "kinnitamisel".</summary>
    public static string? PlainMark(string mark)
    {
        // Any mark containing "kinnitamisel", in any case, gives null.
        if (mark.Contains("kinnitamisel", StringComparison.OrdinalIgnoreCase)) return null;
        // Spaces are removed, one trailing i, p or m is dropped, and commas become dots. So "13.43
        // i" gives "13.43", "10:27,4" gives "10:27.4", and "7914" stays as is.
        var plain = Regex.Match(mark.Replace(" ", string.Empty), @"^(\d+(?:[:.,]\d+)*)[ipm]?$");
        return plain.Success ? plain.Groups[1].Value.Replace(',', '.') : null;
    }

    public static IReadOnlyList<string> AgeClasses { get; } = ["U23", "U20", "U18", "U16", "U14"];
}
