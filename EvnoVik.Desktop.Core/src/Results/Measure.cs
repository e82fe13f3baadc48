using System.Globalization;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// The distance of a throwing or jumping mark in metres with hundredths - 16.29 m. Read from metres (16.29)
/// and from a whole number: below <c>metresBelow</c> it is metres, otherwise centimetres (1629).
/// </summary>
public static class Measure
{
    /// <summary>
    /// A whole number at or above metresBelow is read as centimetres. With the default of 50, "16"
    /// gives 1600 and "1629" gives 1629. Signs, zero and blank text give null.
    /// </summary>
    public static int? TryParseCentimetres(string? text, int metresBelow = 50)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var value = text.Trim().Replace(',', '.');
        if (value.Contains('.'))
        {
            var parts = value.Split('.');
            if (parts.Length != 2
                || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var metres)
                || parts[1].Length == 0 || parts[1].Length > 2
                || !int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var decimals))
                return null;
            // A single decimal digit means tenths, so "16.3" gives 1630 and "16.29" gives 1629.
            decimals *= parts[1].Length == 1 ? 10 : 1;
            var centimetres = metres * 100 + decimals;
            return centimetres > 0 ? centimetres : null;
        }
        if (!int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var whole) || whole <= 0)
            return null;
        return whole >= metresBelow ? whole : whole * 100;
    }

    /// <summary>
    /// The two-digit pad keeps the hundredths in place: 1605 becomes "16.05", not "16.5".
    /// </summary>
    public static string Format(int centimetres)
        => $"{centimetres / 100}.{centimetres % 100:00}";

    /// <summary>The wind of a sprint - -1.5, +2.0, 0.8 - in metres per second; empty for none. Unparsable says no.</summary>
    public static bool TryParseWind(string? text, out decimal? wind)
    {
        wind = null;
        // Empty text means no wind and still counts as success.
        if (string.IsNullOrWhiteSpace(text)) return true;
        if (!decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value))
            return false;
        wind = value;
        return true;
    }
}
