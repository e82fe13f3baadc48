using System.Globalization;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// Reads typed track times as milliseconds and shows them rounded up to the
/// chosen precision.
/// </summary>
public static class TrackTime
{
    /// <summary>Milliseconds, or null if not recognizable or not above zero.</summary>
    public static long? TryParseMilliseconds(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;

        var value = text.Trim();

        // A comma is a decimal separator. With both a comma and a dot and no colon,
        // the dot separates the minutes («1.02,34» is 1:02.34).
        if (value.Contains(',') && value.Contains('.') && !value.Contains(':'))
            value = value.Replace('.', ':');
        value = value.Replace(',', '.');

        long totalMinutes = 0;
        // Two colons mean h:m:s. totalMinutes holds whole minutes until the final line
        // converts them: «1:02:03.5» gives 60, then 62 minutes, then 3723500 ms.
        if (value.Count(c => c == ':') == 2)
        {
            // h:m:s: hours are folded into the minutes.
            var colon = value.IndexOf(':');
            if (!long.TryParse(value[..colon], NumberStyles.None, CultureInfo.InvariantCulture, out var hours))
                return null;
            value = value[(colon + 1)..];
            // The minutes are only range-checked here; they are parsed again and added below.
            if (!long.TryParse(value[..value.IndexOf(':')], NumberStyles.None, CultureInfo.InvariantCulture, out var minutes) || minutes >= 60)
                return null;
            totalMinutes = hours * 60;
        }

        var minuteSeparator = value.IndexOf(':');
        if (minuteSeparator >= 0)
        {
            // NumberStyles.None accepts digits only, so signs, spaces and an empty part such as
            // «:30» are rejected.
            if (!long.TryParse(value[..minuteSeparator], NumberStyles.None, CultureInfo.InvariantCulture, out var wholeMinutes))
                return null;
            totalMinutes += wholeMinutes;
            value = value[(minuteSeparator + 1)..];
        }

        var parts = value.Split('.');
        if (parts.Length > 2 || !long.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out var seconds))
            return null;

        // With minutes given, the seconds must stay below 60.
        if (minuteSeparator >= 0 && seconds >= 60)
            return null;

        // The fraction is read as milliseconds from its first three digits; any
        // nonzero digit beyond those adds one more millisecond.
        long fraction = 0;
        if (parts.Length == 2)
        {
            var digits = parts[1];
            // At most six fraction digits; a trailing dot as in «12.» is rejected.
            if (digits.Length is 0 or > 6 || !digits.All(char.IsAsciiDigit))
                return null;
            var milliseconds = digits.Length > 3 ? digits[..3] : digits;
            var unscaled = long.Parse(milliseconds, CultureInfo.InvariantCulture);
            // «12.5» scales 5 to 500 ms and «12.05» scales 5 to 50 ms.
            var scale = milliseconds.Length switch { 1 => 100, 2 => 10, _ => 1 };
            fraction = unscaled * scale;
            // «12.3456» gives 345 plus 1, so extra digits never round the time down.
            if (digits.Length > 3 && digits[3..].Any(c => c != '0'))
                fraction++;
        }

        var result = (totalMinutes * 60 + seconds) * 1000 + fraction;
        // Zero gives null, so «0» and «0.000» are not times.
        return result > 0 ? result : null;
    }

    /// <summary>Rounds up to tenths or whole seconds; any other precision shows hundredths.</summary>
    public static string Format(long milliseconds, string precision)
    {
        if (precision is not ("Tenths" or "Seconds"))
            return Format(milliseconds);

        var step = precision == "Seconds" ? 1000 : 100;
        // Ceiling to the step: 10010 ms in tenths gives 10100, shown «10.1»; in seconds it gives
        // 11000, shown «11».
        var ticks = (milliseconds + step - 1) / step * step;
        var total = ticks / 1000;
        var fraction = precision == "Tenths" ? $".{ticks % 1000 / 100}" : string.Empty;
        var hours = total / 3600;
        var minutes = total / 60 % 60;
        var seconds = total % 60;
        if (hours > 0)
            return $"{hours}:{minutes:00}:{seconds:00}{fraction}";
        return minutes > 0 ? $"{minutes}:{seconds:00}{fraction}" : $"{seconds}{fraction}";
    }

    public static string Format(long milliseconds)
    {
        // Ceiling to hundredths. Hours are never split off, so 3723500 ms shows as «62:03.50».
        var hundredths = (milliseconds + 9) / 10;
        var minutes = hundredths / 6000;
        var seconds = hundredths % 6000 / 100;
        var part = hundredths % 100;
        return minutes > 0 ? $"{minutes}:{seconds:00}.{part:00}" : $"{seconds}.{part:00}";
    }
}
