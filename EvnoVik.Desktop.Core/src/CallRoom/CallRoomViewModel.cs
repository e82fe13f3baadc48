using System.Collections.ObjectModel;
using System.Text.Json;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Mvvm;

namespace EvnoVik.Desktop.Core.CallRoom;

/// <summary>
/// The call-room screen: a competition's heats and one heat's call room with its athletes. The screen
/// opens on the running competition; the picker switches to another. Refreshing reads the heats and
/// the current call room again.
/// </summary>
public sealed class CallRoomViewModel : ObservableObject
{
    /// <summary>Makes the source of a session for a server address.</summary>
    private readonly Func<string, ICallRoomSource> _connect;
    private ICallRoomSource? _source;
    private CompetitionInfo? _competition;
    private CallRoomInfo? _room;
    private bool _refreshing;
    private string? _lastHeats;
    private string? _lastRoom;
    private string _serverUrl = string.Empty;
    private string _userName = string.Empty;
    private string _status = string.Empty;

    public CallRoomViewModel(Func<string, ICallRoomSource> connect)
    {
        _connect = connect;
        // The password comes in as the command parameter and is never stored. Connect stays
        // disabled until both trimmed fields are non-empty.
        ConnectCommand = new AsyncCommand<string>(ConnectAsync,
            (_) => ServerUrl.Trim().Length > 0 && UserName.Trim().Length > 0,
            Report);
        RefreshCommand = new AsyncCommand(RefreshAsync, () => _competition != null, Report);
        OpenCommand = new AsyncCommand<CallRoomHeatInfo>(OpenAsync, (h) => h != null, Report);
        ToggleCommand = new AsyncCommand<CallRoomAthleteInfo>(ToggleAsync, (a) => a != null && IsOpen, Report);
        CloseCommand = new AsyncCommand(CloseAsync, () => IsOpen, Report);
        ReopenCommand = new AsyncCommand(ReopenAsync, () => CanReopen, Report);
        // A null code falls back to English.
        SetLanguageCommand = new DelegateCommand<string>((code) => Loc.Instance.SetLanguage(code ?? Loc.English));
    }

    /// <summary>From the host: the yes/no of the DNE question at Close.</summary>
    public Func<string, bool>? Confirm { get; set; }

    public DelegateCommand<string?> SetLanguageCommand { get; }

    public ObservableCollection<CompetitionInfo> Competitions { get; } = [];
    public ObservableCollection<CallRoomHeatInfo> Heats { get; } = [];
    public ObservableCollection<CallRoomAthleteInfo> Athletes { get; } = [];

    /// <summary>The server.</summary>
    public string ServerUrl
    {
        get => _serverUrl;
        set { if (Set(ref _serverUrl, value)) ConnectCommand.RaiseCanExecuteChanged(); }
    }

    /// <summary>The account's user name.</summary>
    public string UserName
    {
        get => _userName;
        set { if (Set(ref _userName, value)) ConnectCommand.RaiseCanExecuteChanged(); }
    }

    public string Status { get => _status; private set => Set(ref _status, value); }

    public AsyncCommand<string> ConnectCommand { get; }
    public AsyncCommand RefreshCommand { get; }
    public AsyncCommand<CallRoomHeatInfo> OpenCommand { get; }
    public AsyncCommand<CallRoomAthleteInfo> ToggleCommand { get; }
    public AsyncCommand CloseCommand { get; }
    public AsyncCommand ReopenCommand { get; }

    /// <summary>Whether the picker and the refresh apply, that is, whether there is a session.</summary>
    public bool IsSignedIn => _source != null;

    /// <summary>The competition the picker shows and the refresh reads; the running one, or the first, after the session.</summary>
    public CompetitionInfo? Competition
    {
        get => _competition;
        // Setters cannot await, so the work runs through Fire. SelectCompetitionAsync stores the
        // value and raises Competition. The null and equality checks stop that notification from
        // starting the work again.
        set { if (value != null && !Equals(value, _competition)) Fire(() => SelectCompetitionAsync(value)); }
    }

    /// <summary>The current call room's heat and state; a "not selected" text before one is chosen.</summary>
    public string RoomTitle => _room is { } r
        ? $"{r.Name} - {(r.Closed ? Loc.T("closed") : r.Open ? Loc.T("open") : r.Started ? Loc.T("the heat has started") : string.Empty)}".TrimEnd(' ', '-')
        : Loc.T("Call room not selected");

    /// <summary>The current call room's heat; null before one is chosen.</summary>
    public Guid? RoomHeatId => _room?.HeatId;

    /// <summary>True while the current call room is open.</summary>
    public bool IsOpen => _room is { Open: true };

    /// <summary>Whether the call room can be reopened; only a closed call room of an unstarted heat.</summary>
    public bool CanReopen => _room is { Closed: true, Started: false };

    /// <summary>"showed up / all".</summary>
    public string CountText => _room is { } r
        ? $"{r.Athletes.Count(a => a.ShowedUp)} / {r.Athletes.Count}"
        : string.Empty;

    /// <summary>
    /// Logs in, then lists this account's competitions and fills the view with the one in progress,
    /// or failing that the first.
    /// </summary>
    public async Task ConnectAsync(string? password)
    {
        var source = _connect(ServerUrl.Trim());
        await source.LoginAsync(UserName.Trim(), password ?? string.Empty);
        // The session is kept only after login succeeds, so a failed login leaves the previous one
        // in place.
        _source = source;
        OnPropertyChanged(nameof(IsSignedIn));

        Competitions.Clear();
        // Running competitions come first (true sorts above false), then the newest start date.
        foreach (var competition in (await source.CompetitionsAsync())
            .OrderByDescending((x) => x.State == CompetitionState.Running)
            .ThenByDescending((x) => x.StartDate))
        {
            Competitions.Add(competition);
        }

        Status = Loc.F("{0} competition(s).", Competitions.Count);
        // Because of the sort, this is always the first entry, or null when the list is empty.
        var first = Competitions.FirstOrDefault((x) => x.State == CompetitionState.Running) ?? Competitions.FirstOrDefault();
        if (first != null) await SelectCompetitionAsync(first);
    }

    /// <summary>The picker, and the first competition after the session: its heats, and its call room if one is chosen.</summary>
    public async Task SelectCompetitionAsync(CompetitionInfo competition)
    {
        _competition = competition;
        _room = null;
        // Clearing the keys makes the next load refill the rows even if the new data equals the
        // old.
        _lastHeats = _lastRoom = null;
        Athletes.Clear();
        OnPropertyChanged(nameof(Competition));
        RoomChanged();
        // Refresh depends on a competition being set.
        RefreshCommand.RaiseCanExecuteChanged();
        await RefreshAsync();
    }

    /// <summary>Opens the picked heat's call room and shows it.</summary>
    public async Task OpenAsync(CallRoomHeatInfo? heat)
    {
        if (_source == null || heat == null) return;
        Show(await _source.OpenAsync(heat.HeatId));
        // Opening changes the heat's state, so the heat list is read again.
        await LoadHeatsAsync();
    }

    /// <summary>Toggles an athlete's show-up, then reads the call room and the heats again.</summary>
    public async Task ToggleAsync(CallRoomAthleteInfo? athlete)
    {
        // Pattern locals keep the same source and heat across the awaits, even if the fields
        // change.
        if (_source is not { } source || athlete is not { } a || _room is not { } room) return;
        await source.ToggleAsync(a.HeatAthleteId);
        Show(await source.GetAsync(room.HeatId));
        await LoadHeatsAsync();
    }

    /// <summary>Closes the call room, which marks DNE everyone who did not show up; the question shows how many that is.</summary>
    public async Task CloseAsync()
    {
        if (_source is not { } source || _room is not { Open: true } room) return;
        // Counts only Active athletes who did not show up. For example, 10 athletes with 7 showed
        // up and 1 not Active gives 2. The server's own count, returned below, can differ.
        var noShows = room.Athletes.Count(a => !a.ShowedUp && a.Status == ParticipationStatus.Active);
        // With no Confirm set, the room closes without asking.
        if (Confirm is { } confirm && !confirm(Loc.F("Close the call room of {0}? {1} athlete(s) who did not show up get DNE.", room.Name, noShows))) return;

        var dne = await source.CloseAsync(room.HeatId);
        // Close returns only the count, so the room is read again for its new state.
        Show(await source.GetAsync(room.HeatId));
        await LoadHeatsAsync();
        Status = Loc.F("The call room is closed. DNE: {0}.", dne);
    }

    /// <summary>Opens a closed call room again, for a heat that has not started.</summary>
    public async Task ReopenAsync()
    {
        if (_source is not { } source || _room is not { } room) return;
        await source.ReopenAsync(room.HeatId);
        Show(await source.GetAsync(room.HeatId));
        await LoadHeatsAsync();
    }

    /// <summary>Reads this competition's heats, and the current call room; skipped while a refresh is running.</summary>
    public async Task RefreshAsync()
    {
        // A call made while one is running returns at once; it does not queue. A refresh whose
        // competition was changed meanwhile is done again for the new one.
        if (_source == null || _competition is not { } competition || _refreshing) return;
        _refreshing = true;
        try
        {
            await LoadHeatsAsync();
            if (_room is { } room)
            {
                Show(await _source.GetAsync(room.HeatId));
            }

            // Reached only on success; a failure leaves the status to Report.
            Status = Loc.F("Updated {0:HH:mm:ss}.", DateTime.Now);
        }
        finally { _refreshing = false; }
        if (!Equals(competition, _competition)) await RefreshAsync();
    }

    private async Task LoadHeatsAsync()
    {
        if (_source is not { } source || _competition is not { } competition) return;
        var heats = await source.HeatsAsync(competition.Id);
        // The heats of a competition left while they were on their way are not shown.
        if (!Equals(competition, _competition)) return;
        // The language is part of the key, so a language switch rebuilds the rows even when the
        // data is unchanged.
        var key = JsonSerializer.Serialize(heats) + Loc.Instance.Language;
        // An unchanged list leaves the collection untouched.
        if (key == _lastHeats) return;
        _lastHeats = key;

        Heats.Clear();
        foreach (var heat in heats) Heats.Add(heat);
        // Because of the early return, this message is set only when the list has just changed to
        // empty.
        if (heats.Count == 0) Status = Loc.T("No heats with a start list, or the competition has no call room.");
    }

    /// <summary>Keeps the room, and refills the athletes only when the room or the language changed.</summary>
    private void Show(CallRoomInfo room)
    {
        var key = JsonSerializer.Serialize(room) + Loc.Instance.Language;
        // The room is always replaced, so IsOpen, CanReopen and the title follow the newest state
        // even when the rows are kept.
        _room = room;
        if (key != _lastRoom)
        {
            _lastRoom = key;
            Athletes.Clear();
            foreach (var athlete in room.Athletes) Athletes.Add(athlete);
        }

        // Raised on every call, because the row key does not cover these derived values.
        RoomChanged();
    }

    private void RoomChanged()
    {
        OnPropertyChanged(nameof(RoomTitle));
        OnPropertyChanged(nameof(RoomHeatId));
        OnPropertyChanged(nameof(IsOpen));
        OnPropertyChanged(nameof(CanReopen));
        OnPropertyChanged(nameof(CountText));
        ToggleCommand.RaiseCanExecuteChanged();
        CloseCommand.RaiseCanExecuteChanged();
        ReopenCommand.RaiseCanExecuteChanged();
    }

    /// <summary>Runs the picker's work as async void; errors are shown.</summary>
    private async void Fire(Func<Task> work)
    {
        // Every exception is caught here; otherwise an async void method would raise it on the
        // synchronization context.
        try { await work(); }
        catch (Exception ex) { Report(ex); }
    }

    /// <summary>A network failure or timeout shows "unreachable; trying again", anything else its own message.</summary>
    private void Report(Exception ex) => Status = ex is HttpRequestException or TaskCanceledException
        ? Loc.T("Cannot reach the server; trying again.")
        : ex.Message;
}
