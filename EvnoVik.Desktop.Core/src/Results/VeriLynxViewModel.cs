using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Desktop.Core.Timing;
using System.Collections.Concurrent;
using System.IO;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// Takeoff images from VeriLynx. The start lists are written into the chosen
/// folder, and every new complete JPEG that appears there is sent to the server.
/// </summary>
public sealed class VeriLynxViewModel : ObservableObject, IDisposable
{
    private readonly Func<IEvnoVikApi?> _api;
    private readonly Func<Guid?> _competition;
    private readonly TimingSettings _settings;
    private FileSystemWatcher? _watcher;
    private int _count;
    /// <summary>
    /// Path to the write time last taken for sending. Case-insensitive to match Windows paths;
    /// concurrent because watcher events arrive on pool threads. Entries are only removed when an
    /// upload fails, so they outlive stops and restarts.
    /// </summary>
    private readonly ConcurrentDictionary<string, DateTime> _sent = new(StringComparer.OrdinalIgnoreCase);
    private string _status = "Väljas.";

    public VeriLynxViewModel(Func<IEvnoVikApi?> api, Func<Guid?> competition, TimingSettings settings)
    {
        _api = api;
        _competition = competition;
        _settings = settings;
        WriteStartListsCommand = new AsyncCommand(WriteStartListsAsync,
            () => Folder.Trim().Length > 0,
            ex => Status = "Viga: " + ex.Message);
        StartCommand = new AsyncCommand(() =>
        {
            Start();
            return Task.CompletedTask;
        }, () => !IsWatching && Folder.Trim().Length > 0, ex => Status = "Viga: " + ex.Message);
        StopCommand = new AsyncCommand(() =>
        {
            Stop();
            return Task.CompletedTask;
        }, () => IsWatching, ex => Status = ex.Message);
    }

    /// <summary>VeriLynx's start-list output folder, kept in the timing settings.</summary>
    public string Folder
    {
        get => _settings.VeriLynxFolder;
        set
        {
            // Equal values return early, so Save is not called again.
            if (_settings.VeriLynxFolder == value) return;
            _settings.VeriLynxFolder = value;
            _settings.Save();
            OnPropertyChanged(nameof(Folder));
            WriteStartListsCommand.RaiseCanExecuteChanged();
            StartCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Derived from _watcher, so every change to it must be followed by Refresh.
    /// </summary>
    public bool IsWatching => _watcher is not null;

    public string Status
    {
        get => _status;
        private set => Set(ref _status, value);
    }

    public AsyncCommand WriteStartListsCommand { get; }

    public AsyncCommand StartCommand { get; }

    public AsyncCommand StopCommand { get; }

    /// <summary>
    /// Puts the server's start list and field schedule into the folder as
    /// lynx.evt and fldlynx.sch.
    /// </summary>
    public async Task WriteStartListsAsync()
    {
        if (_api() is not { } api || _competition() is not { } competition)
        {
            Status = "Vali võistlus.";
            return;
        }
        var folder = Folder.Trim();
        Directory.CreateDirectory(folder);

        // Each download completes before its file is opened, so a failed request leaves the old
        // file as it was; a failure after the first write leaves lynx.evt new and fldlynx.sch old.
        // Errors reach the command's handler.
        await File.WriteAllBytesAsync(Path.Combine(folder, "lynx.evt"),
            await api.GetLynxFileAsync(competition, "verilynx/lynx.evt"));
        await File.WriteAllBytesAsync(Path.Combine(folder, "fldlynx.sch"),
            await api.GetLynxFileAsync(competition, "verilynx/fldlynx.sch"));
        Status = $"Stardinimekirjad kirjutatud: {folder} ({DateTime.Now:HH:mm:ss})";
    }

    /// <summary>Watch the folder: pictures present now count as sent, the rest go as they come.</summary>
    public void Start()
    {
        // Disposes any earlier watcher, so calling Start twice leaves only one.
        Stop();
        var folder = Folder.Trim();
        // Pictures already here keep their current write time and are only sent if rewritten
        // later. Throws if the folder does not exist.
        foreach (var existing in Directory.EnumerateFiles(folder, "*.jpg"))
            _sent[existing] = File.GetLastWriteTimeUtc(existing);

        // Size and LastWrite make each stage of a save raise Changed, so one picture can start
        // several SendAsync calls; the _sent check drops the repeats.
        _watcher = new FileSystemWatcher(folder, "*.jpg")
        {
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
        };
        // The task is discarded; SendAsync reports its outcome through Status.
        _watcher.Created += (_, e) => _ = SendAsync(e.FullPath);
        _watcher.Changed += (_, e) => _ = SendAsync(e.FullPath);
        // Renamed catches a picture that gets its final name by renaming.
        _watcher.Renamed += (_, e) => _ = SendAsync(e.FullPath);
        _watcher.EnableRaisingEvents = true;

        _count = 0;
        Status = "Ootan pilte: " + folder;
        Refresh();
    }

    /// <summary>Ends the watch.</summary>
    public void Stop()
    {
        _watcher?.Dispose();
        _watcher = null;
        Status = "Väljas.";
        Refresh();
    }

    /// <summary>
    /// VeriLynx saves a picture in stages, so it is read again until it ends
    /// with the JPEG end marker, then sent once per write time.
    /// </summary>
    public async Task SendAsync(string path)
    {
        if (_api() is not { } api || _competition() is not { } competition)
        {
            Status = "Vali võistlus: pilti pole kuhu saata.";
            return;
        }

        byte[]? picture = null;
        for (var attempt = 0; attempt < 10 && picture is null; attempt++)
        {
            // 150 ms first, then 300 ms between tries: about 2.85 s in all before giving up.
            await Task.Delay(attempt == 0 ? 150 : 300);
            // An IOException, as from a file still locked or removed, just uses up one try.
            try
            {
                var written = File.GetLastWriteTimeUtc(path);
                // A same or older write time means this version was already taken; a rewrite with
                // a newer time is sent again.
                if (_sent.TryGetValue(path, out var sent) && sent >= written)
                    return;
                // FileShare.ReadWrite lets the read go ahead while VeriLynx may still hold the
                // file open for writing.
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var memory = new MemoryStream();
                await stream.CopyToAsync(memory);
                picture = memory.ToArray();
                // A complete JPEG ends with the FF D9 end-of-image marker. It is marked before the
                // upload so parallel events for the same write return early (only the call whose
                // mark takes sends it); otherwise it is read again on the next try.
                if (picture.Length >= 4 && picture[^2] == 0xFF && picture[^1] == 0xD9)
                {
                    if (!(_sent.TryGetValue(path, out var had) ? had < written && _sent.TryUpdate(path, written, had) : _sent.TryAdd(path, written)))
                        return;
                }
                else
                    picture = null;
            }
            catch (IOException)
            {
            }
        }

        if (picture is null)
        {
            Status = "Ei saanud lugeda: " + Path.GetFileName(path);
            return;
        }

        try
        {
            await api.SendTakeoffImageAsync(competition, Path.GetFileName(path), picture);
            // Interlocked because several uploads can finish at once.
            Status = $"Saadetud {Interlocked.Increment(ref _count)}. pilt: {Path.GetFileName(path)} ({DateTime.Now:HH:mm:ss})";
        }
        catch (Exception ex)
        {
            // Unmarked so a later event for this file sends it again.
            _sent.TryRemove(path, out _);
            Status = "Ei saadetud " + Path.GetFileName(path) + ": " + ex.Message;
        }
    }

    private void Refresh()
    {
        OnPropertyChanged(nameof(IsWatching));
        StartCommand.RaiseCanExecuteChanged();
        StopCommand.RaiseCanExecuteChanged();
    }

    public void Dispose()
    {
        Stop();
    }
}
