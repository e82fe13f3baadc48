using System.Globalization;

namespace EvnoVik.Desktop.Core.Timing;

/// <summary>Reads the reaction time files that ReacTime saves to its folder.</summary>
public static class ReactimeFormat
{
    /// <summary>Below this the start is graded as a false start.</summary>
    public const int FalseStartMilliseconds = 100;

    /// <summary>
    /// The line's own file for the heat that is running.
    /// </summary>
    /// <remarks>
    /// The event, round and heat are read from the underscored name, and the newest matching
    /// <c>.RIF</c> file is taken.
    /// </remarks>
    public static string FindRifFile(string folder, int eventNumber, int roundNumber, int heatNumber)
    {
        // Used only to name the file in the exception; event 7, round 1, heat 3 gives
        // 007_1_03.RIF.
        string expected = Path.Combine(folder, $"{eventNumber:000}_{roundNumber}_{heatNumber:00}.RIF");
        // A missing folder also ends in FileNotFoundException. Parts are compared as numbers, so
        // 7_1_3.rif and 007_1_03.RIF both match, and the newest write time wins.
        string? file = Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder, "*.rif")
                .Where(file =>
                {
                    string[] parts = Path.GetFileNameWithoutExtension(file).Split('_');
                    // The extension is checked again because on Windows a three-letter pattern
                    // also returns longer extensions such as .rifx. NumberStyles.None rejects
                    // signs and spaces in each part.
                    return string.Equals(Path.GetExtension(file), ".rif", StringComparison.OrdinalIgnoreCase)
                        && parts.Length == 3
                        && int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out int e) && e == eventNumber
                        && int.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out int r) && r == roundNumber
                        && int.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out int h) && h == heatNumber;
                })
                .OrderByDescending(File.GetLastWriteTimeUtc)
                .FirstOrDefault()
            : null;
        if (file == null)
        {
            throw new FileNotFoundException(
                $"ReacTime has not saved {Path.GetFileName(expected)} to the folder yet.",
                expected);
        }

        return file;
    }

    private static readonly string[] LaneNames = ["lane", "rada", "track", "line", "bahn"];
    private static readonly string[] BibNames = ["bib", "nr", "number", "no", "id", "startnumber"];
    private static readonly string[] ReactionNames = ["reaction", "reactiontime", "react", "rt", "reaktsioon", "reaktsiooniaeg", "time", "aeg"];

    /// <summary>
    /// Reads ReacTime's reaction file: lane, plate number and reaction time.
    /// </summary>
    /// <remarks>
    /// The separator is a semicolon, a tab or a comma. A header row of lane/rada/track,
    /// bib/nr/number/no and reaction/reaktsioon is understood; without a header the columns are
    /// lane, reaction or lane, bib, reaction.
    /// </remarks>
    public static IReadOnlyList<ReactionRow> Parse(string text)
    {
        // Any mix of line endings is accepted. Lines starting with ;, # or // are dropped, so a
        // semicolon row whose first field is empty goes too.
        List<string> lines = text
            .Replace("\r\n", "\n")
            .Replace('\r', '\n')
            .Split('\n')
            .Select(x => x.Trim())
            .Where(x => x.Length > 0 && !x.StartsWith(';') && !x.StartsWith('#') && !x.StartsWith("//"))
            .ToList();
        if (lines.Count == 0)
        {
            throw new FormatException("The reaction time file is empty.");
        }

        // Chosen from the first kept line alone; a semicolon wins over a tab, a tab over a comma.
        char separator = lines[0].Contains(';') ? ';' : lines[0].Contains('\t') ? '\t' : ',';
        int laneColumn = -1;
        int bibColumn = -1;
        int reactionColumn = -1;
        int first = 0;
        // Header names are compared after Normalise, so "Reaction Time" and "reaction_time" both
        // become reactiontime.
        string[] fields = lines[0].Split(separator).Select(Normalise).ToArray();
        // A line is a header when some field has a letter and is not itself a time; "s0.498" or
        // "498ms" stay data.
        if (fields.Any(x => x.Length > 0 && x.Any(char.IsLetter) && ParseMilliseconds(x) == null))
        {
            // A header row: find the columns by what they are called.
            laneColumn = Array.FindIndex(fields, x => LaneNames.Contains(x));
            // FindIndex keeps the first matching column; with both "time" and "reaction" present,
            // whichever comes first is used.
            bibColumn = Array.FindIndex(fields, x => BibNames.Contains(x));
            reactionColumn = Array.FindIndex(fields, x => ReactionNames.Contains(x));
            first = 1;
            if (reactionColumn < 0 || (laneColumn < 0 && bibColumn < 0))
            {
                throw new FormatException("The reaction time file has a header, but it needs a reaction column and a lane or bib column.");
            }
        }
        else
        {
            // No header: either lane, reaction or lane, bib, reaction.
            int columns = fields.Length;
            if (columns < 2)
            {
                throw new FormatException("The reaction time file needs at least two columns: lane and reaction time.");
            }

            laneColumn = 0;
            // Three or more columns read as lane, bib, reaction; further columns are ignored.
            reactionColumn = columns >= 3 ? 2 : 1;
            bibColumn = columns >= 3 ? 1 : -1;
        }

        List<ReactionRow> rows = new();
        foreach (string line in lines.Skip(first))
        {
            string[] field = line.Split(separator).Select(x => x.Trim()).ToArray();
            // A row too short for the reaction column, or whose time does not parse, gets null and
            // is skipped below.
            int? reaction = reactionColumn < field.Length ? ParseMilliseconds(field[reactionColumn]) : null;
            // Only a positive whole number counts as a lane, so 0 or L3 leaves it null.
            int? lane = laneColumn >= 0 && laneColumn < field.Length && int.TryParse(field[laneColumn], NumberStyles.None, CultureInfo.InvariantCulture, out int number) && number > 0 ? number : null;
            string? bib = bibColumn >= 0 && bibColumn < field.Length && field[bibColumn].Length > 0 ? field[bibColumn] : null;
            // Rows without a reaction, or with neither lane nor bib, are left out without an
            // error, so the result may be empty.
            if (reaction is { } value && (lane != null || bib != null))
            {
                rows.Add(new ReactionRow(bib, lane, value));
            }
        }

        return rows;
    }

    /// <summary>Reads a reaction time in milliseconds.</summary>
    /// <remarks>
    /// A leading <c>s</c> or <c>^</c> is dropped. Seconds with a decimal point are understood
    /// (<c>0.498</c>), and a value ending in <c>ms</c> or with no point at all is taken to be
    /// whole milliseconds.
    /// </remarks>
    public static int? ParseMilliseconds(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        string value = text.Trim().ToLowerInvariant();
        // Only text starting with s is trimmed, then any run of s, ^ and spaces goes: "s^ 0.498"
        // becomes "0.498".
        if (value.StartsWith('s'))
        {
            value = value.TrimStart('s', '^', ' ');
        }

        // Read before the trailing letters are trimmed, which also drops a lone trailing s:
        // "0.498s" is seconds, "498 ms" milliseconds.
        bool millisecond = value.EndsWith("ms");
        value = value.TrimEnd('s', 'm', ' ').Replace(',', '.');
        if (!decimal.TryParse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal number))
        {
            return null;
        }

        // 0.498 and 498 both give 498. Midpoints round to even: 0.4985 gives 498. A value beyond
        // int range throws OverflowException rather than returning null.
        return millisecond || !value.Contains('.')
            ? (int)Math.Round(number)
            : (int)Math.Round(number * 1000m);
    }

    private static string Normalise(string text)
    {
        // A field with no letter or digit becomes empty; otherwise only spaces and underscores go,
        // so "Lane." stays "lane." and matches no name.
        return new string(text.Trim().ToLowerInvariant().Where(char.IsLetterOrDigit).ToArray()).Length != 0
            ? text.Trim().ToLowerInvariant().Replace(" ", string.Empty).Replace("_", string.Empty)
            : string.Empty;
    }
}
