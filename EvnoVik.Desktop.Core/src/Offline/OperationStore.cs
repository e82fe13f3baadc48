using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace EvnoVik.Desktop.Core.Offline;

/// <summary>
/// Where the offline queue is kept. Swappable so the queue behaviour can be tested without a
/// disk.
/// </summary>
public interface IOperationStore
{
    IReadOnlyList<QueuedOperation> Load();
    void Save(IReadOnlyList<QueuedOperation> operations);

    /// <summary>
    /// Optional — remembers the last rosters and roundups loaded from the server, so the same
    /// window can open again with no network at all. A host without one simply can't reopen
    /// offline.
    /// </summary>
    string? LoadSnapshot(string key) => null;
    /// <summary>
    /// Default implementations return null and ignore saves, so a store without snapshots never
    /// reopens offline.
    /// </summary>
    void SaveSnapshot(string key, string json) { }

    /// The reason the stored queue could not be read, for the shell to tell the user that
    /// operations may be missing. Null when the queue loaded normally.
    string? Warning { get; }
}

/// <summary>For tests, and for nothing else.</summary>
public sealed class InMemoryOperationStore : IOperationStore
{
    /// <summary>
    /// Save copies the list it is given, so later changes to the queue's own list never alter what
    /// is stored.
    /// </summary>
    private List<QueuedOperation> _operations = new();
    private readonly Dictionary<string, string> _snapshots = new();

    public string? Warning => null;

    public IReadOnlyList<QueuedOperation> Load() => _operations.ToList();
    public void Save(IReadOnlyList<QueuedOperation> operations) => _operations = operations.ToList();

    public string? LoadSnapshot(string key)
    {
        lock (_snapshots)
        {
            return _snapshots.GetValueOrDefault(key);
        }
    }

    public void SaveSnapshot(string key, string json)
    {
        lock (_snapshots)
        {
            _snapshots[key] = json;
        }
    }
}

/// <summary>
/// Survives a closed window or a reboot: the queue is kept as a JSON file, with remembered views
/// in a folder beside it.
/// </summary>
public sealed class FileOperationStore : IOperationStore
{
    private readonly string _path;

    public FileOperationStore(string path) => _path = path;

    /// The queue file for one server, under the local application data folder. Two different
    /// servers never share a file.
    public static FileOperationStore ForServer(string serverUrl)
    {
        var serverKey = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(serverUrl.Trim().TrimEnd('/').ToLowerInvariant()))).Substring(0, 10);
        return new FileOperationStore(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "EvnoVik", "Results", $"queue-{serverKey}.json"));
    }

    /// Set when the stored queue could not be read, so the shell can tell the judge that results
    /// queued while offline may be missing — rather than starting empty and saying nothing.
    public string? Warning { get; private set; }

    public IReadOnlyList<QueuedOperation> Load()
    {
        if (!File.Exists(_path))
        {
            // A missing file is a normal first run: empty queue, no Warning.
            return Array.Empty<QueuedOperation>();
        }

        try
        {
            // A file containing just JSON null also loads as an empty queue.
            return JsonSerializer.Deserialize<List<QueuedOperation>>(File.ReadAllText(_path), Json) ?? new();
        }
        catch (JsonException)
        {
            // Never overwrite the original — set it aside so it can still be inspected or recovered.
            var corrupt = $"{_path}.unreadable-{DateTime.UtcNow:yyyyMMddHHmmss}";
            // Moving the bad file away means the next Save writes a fresh queue instead of failing
            // to parse again.
            File.Move(_path, corrupt);
            Warning = $"The saved offline queue could not be read. A copy was kept at {corrupt}.";
            return Array.Empty<QueuedOperation>();
        }
    }

    public void Save(IReadOnlyList<QueuedOperation> operations)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);

        // Write to a temp file and swap it in, so a crash mid-write leaves the previous queue intact
        // rather than a half-written one that can't be read back at all.
        var temp = _path + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(operations, Json));
        // Replaces the old file only once the new content is fully written.
        File.Move(temp, _path, overwrite: true);
    }

    private string SnapshotPath(string key)
    {
        // Anything other than letters, digits and dashes becomes an underscore, so a key can
        // always be used as a file name.
        var safe = new string(key.Select(c => char.IsLetterOrDigit(c) || c is '-' ? c : '_').ToArray());
        // Snapshots live in a folder named after the queue file, for example
        // queue-1A2B3C4D5E.views/roster_1.json.
        return Path.Combine(Path.ChangeExtension(_path, ".views"), $"{safe}.json");
    }

    public string? LoadSnapshot(string key)
    {
        try
        {
            var path = SnapshotPath(key);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        catch (IOException)
        {
            // An unreadable snapshot counts as absent, just like a missing one.
            return null;
        }
    }

    public void SaveSnapshot(string key, string json)
    {
        try
        {
            var path = SnapshotPath(key);
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);

            var temp = path + ".tmp";
            File.WriteAllText(temp, json);
            File.Move(temp, path, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A missing snapshot just means no offline fallback next time — never worth
            // blocking the save itself over.
        }
    }

    /// <summary>
    /// Enums are stored by name, so reordering enum members doesn't change the meaning of saved
    /// items.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
    };
}
