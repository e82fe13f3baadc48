/*
 * Listens for timing signals from the selected tele source and forwards each one as a command to
 * the current competition's clock on the enabled channels. The source and port are stored in
 * TimingSettings and saved whenever they change. Start replaces any running listener, Stop
 * disposes it, and both refresh IsListening and the command states. SendAsync turns a signal kind
 * into a command and a label, sends sync commands at most once per SyncEvery, and reports the
 * outcome or failure through Status. The api and competition delegates are read again on each
 * send, so a signal always goes to the current selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Desktop.Core.Timing;

namespace EvnoVik.Desktop.Core.Results;

// Kuulab telesüsteemi ajasignaale ja saadab need võistluse stopperile.
public sealed class TeleTimingViewModel : ObservableObject, IDisposable
{
    public static readonly TimeSpan SyncEvery = TimeSpan.FromSeconds(2);

    public IReadOnlyList<(string Id, string Text)> Sources => TeleTimingListener.Sources;

    public IReadOnlyList<string> SourceTexts => Sources.Select(x => x.Text).ToList();

    public string SourceText
    {
        // If no entry matches, FirstOrDefault on the tuple list returns a default tuple whose Text
        // is null, so the first source's text is shown instead; this needs Sources to be
        // non-empty.
        get => Sources.FirstOrDefault(x => x.Id == Source).Text ?? Sources[0].Text;
        set
        {
            // Text that matches no entry maps to "off"; if the id is the same as the current one,
            // nothing is saved and no change is raised.
            var id = Sources.FirstOrDefault(x => x.Text == value).Id ?? "off";
            if (id == Source) return;

            _settings.TeleSource = id;
            _settings.Save();
            OnPropertyChanged(nameof(SourceText));
            OnPropertyChanged(nameof(Source));
            // Start is only enabled when Source is not "off", so its can-execute state changes
            // with the source.
            StartCommand.RaiseCanExecuteChanged();
        }
    }

    public string Source => _settings.TeleSource;

    // Port, mida kuulaja kasutab.
    public string Port
    {
        get => _settings.TelePort;
        set
        {
            if (_settings.TelePort == value) return;
            _settings.TelePort = value;
            _settings.Save();
            OnPropertyChanged();
        }
    }

    // Mõlemad kanalid on vaikimisi sees.
    private bool _toTv = true;
    private bool _toStadium = true;

    public bool ToTv
    {
        get => _toTv;
        set => Set(ref _toTv, value);
    }

    public bool ToStadium
    {
        get => _toStadium;
        set => Set(ref _toStadium, value);
    }

    public bool IsListening => _listener is not null;

    private string _status = "Väljas.";

    public string Status
    {
        get => _status;
        private set => Set(ref _status, value);
    }

    public AsyncCommand StartCommand { get; }
    public AsyncCommand StopCommand { get; }

    private readonly Func<IEvnoVikApi?> _api;
    private readonly Func<Guid?> _competition;
    private readonly TimingSettings _settings;
    private TeleTimingListener? _listener;

    // Jooksvat aega saadame kõige rohkem kord SyncEvery jooksul; muud
    // signaalid lähevad kohe ja alustavad selle vahemiku uuesti.
    private DateTimeOffset _lastSync = DateTimeOffset.MinValue;

    public TeleTimingViewModel(Func<IEvnoVikApi?> api, Func<Guid?> competition,
        TimingSettings settings)
    {
        _api = api;
        _competition = competition;
        _settings = settings;

        // Tundmatu salvestatud allika asemel on allikas väljas.
        if (!Sources.Any(x => x.Id == settings.TeleSource)) settings.TeleSource = "off";

        StartCommand = new AsyncCommand(() =>
        {
            Start();
            return Task.CompletedTask;
        }, () => !IsListening && Source != "off", ex => Status = ex.Message);
        StopCommand = new AsyncCommand(() =>
        {
            Stop();
            return Task.CompletedTask;
        }, () => IsListening, ex => Status = ex.Message);
    }

    public void Start()
    {
        // Stopping first keeps at most one listener alive; the old one is disposed before the new
        // one starts on the same source and port.
        Stop();

        var listener = new TeleTimingListener();
        // The returned task is discarded; SendAsync catches its own send failures and reports them
        // in Status.
        listener.Signal += signal => _ = SendAsync(signal);
        listener.Problem += message => Status = "Viga: " + message;
        listener.Start(Source, Port);

        _listener = listener;
        // Trim removes the trailing space when Port is empty.
        Status = ("Kuulan: " + SourceText + " " + Port).Trim();
        Refresh();
    }

    public void Stop()
    {
        _listener?.Dispose();
        _listener = null;

        // When the source is "off", Status keeps whatever message it already had.
        if (Source != "off") Status = "Väljas.";
        Refresh();
    }

    // Signaal saadetakse stopperile käsuna: start, falsestart, stop, wind või sync.
    public async Task SendAsync(TimingSignal signal)
    {
        var api = _api();
        // Without an api or a selected competition, nothing is sent and the signal is lost.
        if (api is null || _competition() is not { } competition) { Status = "Vali võistlus: stopperit pole kuhu saata."; return; }

        var now = DateTimeOffset.UtcNow;
        var (command, label) = signal.Kind switch
        {
            TimingSignalKind.Start => ("start", "Start"),
            TimingSignalKind.FalseStart => ("falsestart", "Valestart"),
            TimingSignalKind.Finish => ("stop", "Finiš " + Format(signal.ElapsedMs)),
            TimingSignalKind.Wind => ("wind", "Tuul " + signal.Wind),
            _ => ("sync", "Jooksev aeg " + Format(signal.ElapsedMs))
        };

        // Example: a sync at 0 s is sent, a sync at 1.5 s is dropped, and a start at 1.8 s is sent
        // and resets the window, so the next sync goes out at 3.8 s or later. The time is recorded
        // before sending, so a failed send still counts toward the window.
        if (command == "sync")
        {
            if (now - _lastSync < SyncEvery) return;
            _lastSync = now;
        }
        else _lastSync = now;

        try
        {
            // Channels are awaited one after another, and the first failure skips the rest. If
            // both channels are off, nothing is sent but Status still shows the label.
            foreach (var display in Channels())
                await api.TeleClockAsync(competition, display, command, signal.ElapsedMs, signal.Wind);
            Status = $"{label} ({DateTime.Now:HH:mm:ss})";
        }
        catch (Exception ex)
        {
            Status = "Ei saanud saata: " + ex.Message;
        }
    }

    private IEnumerable<string> Channels()
    {
        if (ToTv) yield return "tv";
        if (ToStadium) yield return "stadium";
    }

    /// <summary>
    /// A signal with no elapsed time produces an empty time in the label.
    /// </summary>
    private static string Format(long? ms) => ms is { } value ? TrackTime.Format(value) : string.Empty;

    private void Refresh()
    {
        OnPropertyChanged(nameof(IsListening));
        StartCommand.RaiseCanExecuteChanged();
        StopCommand.RaiseCanExecuteChanged();
    }

    public void Dispose() => Stop();
}
