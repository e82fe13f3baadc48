/*
 * Loads and stores the machine-local timing and device settings as lines of key=value text. Open
 * reads whatever file exists at the given path, ignores unknown keys and malformed lines, and
 * keeps the default for anything missing. It also remembers the path so that Save writes back to
 * the same file. Save rewrites the whole file with every known key, so any key it does not know is
 * dropped.
 */
namespace EvnoVik.Desktop.Core.Timing;

/// <summary>
/// Where the results come from and where the bib list lives.  These are local settings,
/// kept in a small key=value file.
/// </summary>
public sealed class TimingSettings
{
    /// <summary>
    /// Set only by Open; an instance made with new has no path, and Save then does nothing.
    /// </summary>
    private string? _path;

    public string LynxFolder { get; set; } = string.Empty;
    public string ReactimeFile { get; set; } = string.Empty;
    public string Server { get; set; } = string.Empty;
    public string User { get; set; } = string.Empty;
    public bool AutoLynx { get; set; }
    public string TeleSource { get; set; } = "off";
    public string TelePort { get; set; } = string.Empty;
    public string EdmSource { get; set; } = "off";
    public string EdmPort { get; set; } = string.Empty;

    /// <summary>Where the wind reading comes from; "off" by default.</summary>
    public string WindSource { get; set; } = "off";
    public string WindPort { get; set; } = string.Empty;
    public string VeriLynxFolder { get; set; } = string.Empty;
    public string InfieldScreen { get; set; } = string.Empty;
    public string InfieldArea { get; set; } = string.Empty;
    /// <summary>
    /// Also used when the file holds a value that is not an integer.
    /// </summary>
    public int InfieldSides { get; set; } = 1;

    /// <summary>Whether a result source is set.</summary>
    public bool HasLynx => LynxFolder.Trim().Length > 0;
    /// <summary>
    /// As with HasLynx, a path made only of spaces counts as not set.
    /// </summary>
    public bool HasReactime => ReactimeFile.Trim().Length > 0;

    public static TimingSettings Open(string path)
    {
        var settings = new TimingSettings { _path = path };
        // A read or permission error leaves every default in place but keeps the path, so a later
        // Save still tries to write.
        try
        {
            // A missing file leaves every default in place.
            if (File.Exists(path))
            {
                foreach (var row in File.ReadAllLines(path))
                {
                    var equals = row.IndexOf('=');
                    // A line with no "=", or with "=" as its first character, has no key and is
                    // skipped.
                    if (equals <= 0) continue;
                    // Only the first "=" splits the line, so a value may contain "=": for
                    // "server=a=b" the value is "a=b".
                    var value = row[(equals + 1)..].Trim();
                    // Keys are trimmed and lower-cased, so " Lynx =" sets LynxFolder; an unknown
                    // key is ignored, and a repeated key keeps its last value.
                    switch (row[..equals].Trim().ToLowerInvariant())
                    {
                        case "lynx": settings.LynxFolder = value; break;
                        case "reactime": settings.ReactimeFile = value; break;
                        case "server": settings.Server = value; break;
                        case "user": settings.User = value; break;
                        // Only the exact text "true" turns this on; "True" or "1" leave it false.
                        case "autolynx": settings.AutoLynx = value == "true"; break;
                        case "telesource": settings.TeleSource = value; break;
                        case "teleport": settings.TelePort = value; break;
                        case "edmsource": settings.EdmSource = value; break;
                        case "edmport": settings.EdmPort = value; break;
                        case "windsource": settings.WindSource = value; break;
                        case "windport": settings.WindPort = value; break;
                        case "verilynx": settings.VeriLynxFolder = value; break;
                        case "infieldscreen": settings.InfieldScreen = value; break;
                        case "infieldarea": settings.InfieldArea = value; break;
                        // Any integer is taken as it stands, negatives included; text that is not
                        // a number gives 1.
                        case "infieldsides": settings.InfieldSides = int.TryParse(value, out var sides) ? sides : 1; break;
                    }
                }
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
        return settings;
    }

    public void Save()
    {
        if (_path is null) return;
        // An IO or permission error is swallowed, so the caller cannot tell whether the file was
        // written.
        try
        {
            // The folder is created first so that a save into a folder that does not yet exist can
            // succeed.
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            // Every key is written with its value trimmed, in the same form Open reads back; keys
            // from the old file that are not listed here are lost.
            File.WriteAllLines(_path, [
                $"lynx={LynxFolder.Trim()}",
                $"reactime={ReactimeFile.Trim()}",
                $"server={Server.Trim()}",
                $"user={User.Trim()}",
                $"autolynx={(AutoLynx ? "true" : "false")}",
                $"telesource={TeleSource.Trim()}",
                $"teleport={TelePort.Trim()}",
                $"edmsource={EdmSource.Trim()}",
                $"edmport={EdmPort.Trim()}",
                $"windsource={WindSource.Trim()}",
                $"windport={WindPort.Trim()}",
                $"verilynx={VeriLynxFolder.Trim()}",
                $"infieldscreen={InfieldScreen.Trim()}",
                $"infieldarea={InfieldArea.Trim()}",
                $"infieldsides={InfieldSides}",
            ]);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { }
    }
}

/// <summary>
/// What a track heat's desk needs for the timing programs: the local settings and the heat's
/// numbers as FinishLynx and Reactime name their files.
/// </summary>
public sealed record HeatTimingContext(TimingSettings Settings, int EventNumber, int RoundNumber, int HeatNumber);
