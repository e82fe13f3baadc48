using System.Globalization;
using System.Text.RegularExpressions;
using EvnoVik.Desktop.Core.Results;

namespace EvnoVik.Desktop.Core.Timing;

/// <summary>Reads the distance meter's and the wind gauge's lines.</summary>
public static class MeasureParser
{
    private static readonly Regex Number = new(@"\d+(?:[.,]\d+)?");

    /// <summary>
    /// The first number on the line as a distance in centimetres, read as <see cref="Measure"/>
    /// reads a typed mark: metres with a point ("D 16.29 m") or whole centimetres ("1629").
    /// Millimetres ("16.294") are cut to the centimetre below, as a mark is measured. Null when
    /// the line holds no distance.
    /// </summary>
    public static int? Distance(string line)
    {
        Match match = Number.Match(line);
        if (!match.Success) return null;
        string text = match.Value.Replace(',', '.');
        int point = text.IndexOf('.');
        return Measure.TryParseCentimetres(point >= 0 && text.Length > point + 3 ? text[..(point + 3)] : text);
    }

    /// <summary>
    /// The first signed reading with one decimal on the line ("+1.2 m/s"), in metres per second,
    /// as the tablo's wind is read; null when the line holds none.
    /// </summary>
    public static decimal? Wind(string line) =>
        OmegaParser.WindOf(line) is { } wind ? decimal.Parse(wind, CultureInfo.InvariantCulture) : null;
}
