using System.Globalization;
using System.Text;
using EvnoVik.Desktop.Core.Localization;

namespace EvnoVik.Desktop.Core.Timing;

/// <summary>
/// The files FinishLynx shares through its folder: the start list <c>lynx.evt</c>, the schedule
/// <c>lynx.sch</c>, a heat's result file <c>E-R-H.lif</c> and its photo-finish picture.
/// </summary>
/// <remarks>
/// All are comma-separated text; a field holding a comma or a quote is put in quotes. Lines
/// starting with a semicolon are comments FinishLynx skips.
/// <list type="bullet">
/// <item><c>lynx.evt</c>: a heat line <c>event,round,heat,name</c>, then one line per athlete
/// <c>,bib,lane,last name,first name,club</c>.</item>
/// <item><c>lynx.sch</c>: one line <c>event,round,heat</c> per heat, in running order.</item>
/// <item><c>.lif</c>: a header <c>event,round,heat,name,wind,wind unit,...</c>, then one row per
/// athlete <c>place,bib,lane,last name,first name,club,time,licence,delta,reaction,...</c>.</item>
/// </list>
/// </remarks>
public static class FinishLynxFormat
{
    /// <summary>The Windows code page FinishLynx writes and reads when the text is not UTF-8.</summary>
    private static readonly Encoding Ansi = CodePagesEncodingProvider.Instance.GetEncoding(1252) ?? Encoding.Latin1;

    private static readonly UTF8Encoding StrictUtf8 = new(false, true);

    /// <summary>Marks the comment line that tells when the file was last written; it is replaced on each write.</summary>
    private const string Stamp = "; Written ";

    private static readonly string[] ImageExtensions = [".jpg", ".jpeg", ".png", ".bmp", ".gif"];

    /// <summary>
    /// Writes the heat into <c>lynx.evt</c> and <c>lynx.sch</c> in the folder. A heat already in a
    /// file is replaced where it stands; a new one is added at the end. Other heats stay as they are.
    /// </summary>
    public static void WriteFiles(string folder, LynxHeat heat, DateTimeOffset now)
    {
        Directory.CreateDirectory(folder);
        string[] numbers = [Number(heat.EventNumber), Number(heat.RoundNumber), Number(heat.HeatNumber)];
        List<string> start = [Join([.. numbers, heat.Name ?? string.Empty])];
        start.AddRange(heat.Athletes.Select(a =>
            "," + Join([a.Bib, a.Lane is { } lane ? Number(lane) : string.Empty, a.LastName, a.FirstName, a.Club])));
        Update(Path.Combine(folder, "lynx.evt"), heat, start, now);
        Update(Path.Combine(folder, "lynx.sch"), heat, [Join(numbers)], now);
    }

    private static void Update(string path, LynxHeat heat, List<string> lines, DateTimeOffset now)
    {
        List<string> kept = [Stamp + now.ToString("yyyy-MM-dd HH:mm:ss zzz", CultureInfo.InvariantCulture)];
        int at = -1;
        bool inHeat = false;
        string[] old = File.Exists(path) ? Lines(Decode(File.ReadAllBytes(path))) : [];
        foreach (string line in old.Where(x => x.Trim().Length > 0 && !x.StartsWith(Stamp, StringComparison.Ordinal)))
        {
            // A line starting with a digit opens a heat; the athlete lines under it (starting with a
            // comma, tab or space) belong to it and go with it.
            if (char.IsDigit(line[0]))
            {
                string[] f = Split(line);
                inHeat = f.Length >= 3 && IsHeat(f[0], f[1], f[2], heat.EventNumber, heat.RoundNumber, heat.HeatNumber);
                if (inHeat && at < 0) at = kept.Count;
            }

            if (!inHeat || line[0] == ';') kept.Add(line);
        }

        kept.InsertRange(at < 0 ? kept.Count : at, lines);
        File.WriteAllText(path, string.Join("\r\n", kept) + "\r\n", Ansi);
    }

    /// <summary>
    /// Reads the heat's result file. The newest <c>.lif</c> whose name holds the three numbers
    /// ("1-1-2.lif", "001-01-02.lif") is taken; it is opened so that FinishLynx may keep writing it.
    /// </summary>
    /// <exception cref="FileNotFoundException">There is no result file for the heat yet.</exception>
    public static LynxResultFile ReadResultFile(string folder, int ev, int round, int heat)
    {
        string path = Find(folder, [".lif"], ev, round, heat)
            ?? throw new FileNotFoundException(
                Loc.F("FinishLynx has not written the result file {0}-{1}-{2}.lif yet.", ev, round, heat),
                Path.Combine(folder, $"{ev}-{round}-{heat}.lif"));
        byte[] bytes;
        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        using (var memory = new MemoryStream())
        {
            stream.CopyTo(memory);
            bytes = memory.ToArray();
        }

        string[][] lines = Lines(Decode(bytes)).Where(x => x.Trim().Length > 0 && !x.StartsWith(';')).Select(Split).ToArray();
        if (lines.Length == 0) throw new FormatException(Loc.F("The result file {0} is empty.", Path.GetFileName(path)));
        string[] head = lines[0];
        // A missing or unreadable number is 0, which TimingImport does not check; a wind that is not
        // a number ("nwi") is no wind, and a missing unit is empty.
        decimal? wind = decimal.TryParse(Field(head, 4), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal w) ? w : null;
        var rows = lines.Skip(1).Select(f => new LynxResultRow(
            Int(Field(f, 0)),
            Int(Field(f, 0)) is null ? Field(f, 0) : null,
            Field(f, 1),
            Int(Field(f, 2)),
            Field(f, 3),
            Field(f, 4),
            Field(f, 5),
            Field(f, 6),
            Field(f, 9))).ToList();
        return new LynxResultFile(Int(Field(head, 0)) ?? 0, Int(Field(head, 1)) ?? 0, Int(Field(head, 2)) ?? 0,
            Field(head, 3), wind, Field(head, 5) ?? string.Empty, rows);
    }

    /// <summary>The heat's photo-finish picture (E-R-H.jpg, .png, .bmp ...), the newest if there are several; null when there is none.</summary>
    public static string? FindImageFile(string folder, int ev, int round, int heat) =>
        Find(folder, ImageExtensions, ev, round, heat);

    /// <summary>
    /// The text of a file: UTF-8 with or without a byte order mark, otherwise the Windows code page
    /// 1252 (Latin-1 with the Windows letters such as š, ž and €).
    /// </summary>
    public static string Decode(byte[] bytes)
    {
        ReadOnlySpan<byte> span = bytes;
        if (span.StartsWith(Encoding.UTF8.Preamble)) return Encoding.UTF8.GetString(span[3..]);
        try
        {
            return StrictUtf8.GetString(bytes);
        }
        catch (DecoderFallbackException)
        {
            return Ansi.GetString(bytes);
        }
    }

    private static string? Find(string folder, string[] extensions, int ev, int round, int heat) =>
        Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder)
                .Where(f => extensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase)
                    && Path.GetFileNameWithoutExtension(f).Split('-') is [var e, var r, var h]
                    && IsHeat(e, r, h, ev, round, heat))
                .OrderByDescending(File.GetLastWriteTimeUtc)
                .FirstOrDefault()
            : null;

    /// <summary>Numbers are compared as numbers, as the heat's watcher does: "001" is 1.</summary>
    private static bool IsHeat(string e, string r, string h, int ev, int round, int heat) =>
        int.TryParse(e, out int a) && a == ev && int.TryParse(r, out int b) && b == round && int.TryParse(h, out int c) && c == heat;

    private static string[] Lines(string text) => text.Replace("\r\n", "\n").Split('\n', '\r');

    private static string? Field(string[] fields, int index) =>
        index < fields.Length && fields[index].Trim().Length > 0 ? fields[index].Trim() : null;

    private static int? Int(string? text) =>
        int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out int n) ? n : null;

    private static string Number(int n) => n.ToString(CultureInfo.InvariantCulture);

    private static string Join(IEnumerable<string> fields) =>
        string.Join(",", fields.Select(f => f.Contains(',') || f.Contains('"') ? "\"" + f.Replace("\"", "\"\"") + "\"" : f));

    /// <summary>Splits a line at commas outside quotes; a doubled quote inside quotes is one quote.</summary>
    private static string[] Split(string line)
    {
        List<string> fields = [];
        var field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); i++; }
            else if (c == '"') quoted = !quoted;
            else if (c == ',' && !quoted) { fields.Add(field.ToString()); field.Clear(); }
            else field.Append(c);
        }

        fields.Add(field.ToString());
        return [.. fields];
    }
}
