/*
 * Drives the result screen of a track heat: it loads a heat snapshot from the API into Rows,
 * submits times, statuses and false starts row by row, and for relay heats edits which candidate
 * runs each leg. When a HeatTimingContext is given, it also writes FinishLynx start files and
 * imports FinishLynx results and Reactime reaction times as a TimingPlan, which ApplyPlanAsync
 * submits one change at a time before reloading. With AutoLynx on, a FileSystemWatcher reports
 * matching .lif files, a one-shot timer waits for writes to settle, and the import is posted back
 * to the captured synchronization context. Timing settings are saved on every property change, and
 * Dispose stops the watcher and the timer.
 */
using System.Collections.ObjectModel;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Desktop.Core.Timing;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>Ratajuoksuerän tulosnäkymän näkymämalli.</summary>
public sealed class TrackHeatViewModel : HeatViewModelBase, IDisposable
{
    /// <summary>
    /// Null means the screen has no timing devices; the timing commands are enabled only through
    /// HasTiming, which is why their handlers dereference it with !.
    /// </summary>
    private readonly HeatTimingContext? _timing;
    private RelayRunnersInfo? _runners;
    private FileSystemWatcher? _watcher;
    /// <summary>
    /// One-shot timer for the automatic import; each matching file event replaces it, so the import
    /// runs 800 ms after the last event.
    /// </summary>
    private System.Threading.Timer? _settle;
    /// <summary>
    /// UTC last-write time of the last photo-finish image uploaded; its default value is earlier
    /// than any real file time, so the first image found is always sent.
    /// </summary>
    private DateTime _photoFinishSent;
    private TrackRowViewModel? _selected;
    /// <summary>
    /// Set only when Apply actually focuses a row, so automatic focusing happens once per view
    /// model.
    /// </summary>
    private bool _focusedOnce;

    public TrackHeatViewModel(IEvnoVikApi api, Guid heatId, string title, Action<string> setStatusMessage,
        UserSession session, HeatTimingContext? timing = null)
        : base(api, heatId, title, setStatusMessage, session)
    {
        _timing = timing;
        SendToLynxCommand = new AsyncCommand(SendToLynxAsync, () => HasTiming, ReportError);
        // Runs after _timing is assigned, so a watcher starts at once if the saved settings
        // already have AutoLynx on.
        Watch();
        ImportLynxCommand = new AsyncCommand(ImportLynxAsync, () => HasTiming, ReportError);
        ImportReactionsCommand = new AsyncCommand(ImportReactionsAsync, () => HasTiming, ReportError);
        // Depends on Selected and _runners, so ShowTheLegs raises CanExecuteChanged whenever
        // either may have changed.
        SaveRunnersCommand = new AsyncCommand(SaveRunnersAsync, () => Selected is not null && _runners is not null, ReportError);
    }

    public ObservableCollection<RelayLegViewModel> Legs { get; } = new();

    public ObservableCollection<TrackRowViewModel> Rows { get; } = new();

    /// <summary>
    /// Captured on the thread that creates the view model; Post uses it to move watcher and timer
    /// callbacks back onto that thread.
    /// </summary>
    private readonly SynchronizationContext? _ui = SynchronizationContext.Current;

    /// <summary>Does this heat have legs? The view uses it to show or hide the list of runners.</summary>
    public bool IsRelay { get; init; }

    /// <summary>Are the legs shown - a relay heat and a team chosen?</summary>
    public bool ShowLegs => IsRelay && Selected is not null && _runners is not null;
    string _runnersMessage = string.Empty;

    public string RunnersMessage { get => _runnersMessage; private set => Set(ref _runnersMessage, value); }

    public AsyncCommand SaveRunnersCommand { get; }

    /// <summary>
    /// Does nothing for non-relay heats; otherwise fetches the team and candidate data, then builds
    /// the legs for the current selection.
    /// </summary>
    public async Task LoadRunnersAsync()
    {
        if (!IsRelay) return;
        _runners = await Api.GetRelayRunnersAsync(HeatId);
        ShowTheLegs();
    }

    private void ShowTheLegs()
    {
        Legs.Clear();
        RunnersMessage = string.Empty;
        // Clearing first means a deselection or missing data leaves no legs, but ShowLegs and the
        // save command still need their notifications.
        if (_runners == null || Selected == null) { OnPropertyChanged(nameof(ShowLegs)); SaveRunnersCommand.RaiseCanExecuteChanged(); return; }
        // A team with no saved runners gets an empty list, so each of its legs starts as Nobody.
        var chosen = _runners.Teams.FirstOrDefault(x => x.HeatAthleteId == Selected.HeatAthleteId)?.Runners
            ?? Array.Empty<Guid?>();
        // Nobody comes first, then candidates from the selected team's club, then the rest by club
        // and name, ignoring case; for club "Vire", a candidate of "vire" comes before one of
        // "Ajax".
        var candidates = new List<RelayRunnerChoice> { RelayLegViewModel.Nobody };
        candidates.AddRange(_runners.Candidates
            .OrderBy(x => string.Equals(x.Club, Selected.ClubText, StringComparison.CurrentCultureIgnoreCase) ? 0 : 1)
            .ThenBy(x => x.Club, StringComparer.CurrentCultureIgnoreCase)
            .ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
        for (var leg = 1; leg <= _runners.TeamSize; leg++)
        {
            // Legs past the end of the saved list get null, and a saved id that matches no
            // candidate also falls back to Nobody.
            var runner = leg <= chosen.Count ? chosen[leg - 1] : null;
            Legs.Add(new RelayLegViewModel(leg, candidates, candidates.FirstOrDefault(x => runner.HasValue && x.AthleteId == runner.Value) ?? RelayLegViewModel.Nobody));
        }
        OnPropertyChanged(nameof(ShowLegs));
        SaveRunnersCommand.RaiseCanExecuteChanged();
    }

    private async Task SaveRunnersAsync()
    {
        if (Selected == null) return;
        // Nobody or any choice with an empty id becomes null, so the list keeps one entry per leg
        // in leg order.
        var runners = Legs.Select(x => x.Runner is { } r && r.AthleteId != Guid.Empty ? (Guid?)r.AthleteId : null).ToList();
        // Only named runners are checked: [X, null, X, null] groups X twice and nothing is sent,
        // while several null legs are allowed.
        if (runners.Where(x => x != null).GroupBy(x => x).Any(g => g.Count() > 1))
        {
            RunnersMessage = Loc.T("A runner cannot run two legs.");
            return;
        }
        await Api.SetRelayRunnersAsync(HeatId, Selected.HeatAthleteId, runners);
        // Reloads the runner data and the heat so the legs show what the server stored; the
        // message is set last because ShowTheLegs clears it.
        _runners = await Api.GetRelayRunnersAsync(HeatId);
        await LoadAsync();
        ShowTheLegs();
        RunnersMessage = Loc.T("The runners are saved.");
    }

    // ---- laite ----

    /// <summary>Onko tulosnäkymä avattu ajanottolaitteiden kanssa.</summary>
    public bool HasTiming => _timing != null;

    /// <summary>Asetukset näytetään hallinnoijalle tai kun ajanottolaitteet ovat käytössä.</summary>
    public override bool ShowSettings => Session.CanManage || HasTiming;

    public string LynxFolder
    {
        // Without timing devices the getter returns an empty string and the setter does nothing.
        get => _timing?.Settings.LynxFolder ?? string.Empty;
        set
        {
            if (_timing == null || _timing.Settings.LynxFolder == value) return;
            _timing.Settings.LynxFolder = value;
            // A new folder is saved at once and Watch restarts the watcher on it.
            _timing.Settings.Save();
            Watch();
            OnPropertyChanged();
        }
    }

    /// <summary>Reactime-tiedosto tai kansio, josta erän tiedosto haetaan.</summary>
    public string ReactimeFile
    {
        get => _timing?.Settings.ReactimeFile ?? string.Empty;
        set
        {
            if (_timing == null || _timing.Settings.ReactimeFile == value) return;
            // Unlike LynxFolder, changing this file does not restart the watcher; it is read only
            // when reactions are imported.
            _timing.Settings.ReactimeFile = value;
            _timing.Settings.Save();
            OnPropertyChanged();
        }
    }

    public bool AutoLynx
    {
        get => _timing?.Settings.AutoLynx ?? false;
        set
        {
            // Turning this on starts the watcher and turning it off disposes it, both through
            // Watch.
            if (_timing == null || _timing.Settings.AutoLynx == value) return;
            _timing.Settings.AutoLynx = value;
            _timing.Settings.Save();
            OnPropertyChanged();
            Watch();
        }
    }

    private void Watch()
    {
        // The old watcher is always dropped first, so a changed folder or a turned-off setting
        // leaves no watcher on the previous folder.
        _watcher?.Dispose();
        _watcher = null;
        // A watcher starts only when AutoLynx is on, a Lynx folder is set and the trimmed folder
        // exists; a folder created later is not watched until a setting changes again.
        if (_timing is not { Settings.AutoLynx: true } ctx
            || !ctx.Settings.HasLynx
            || !Directory.Exists(ctx.Settings.LynxFolder.Trim())) return;

        // Watches only .lif files in that folder, for new names and for changes in size or
        // last-write time.
        _watcher = new FileSystemWatcher(ctx.Settings.LynxFolder.Trim(), "*.lif")
        {
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
        };
        _watcher.Changed += OnLynxFile;
        _watcher.Created += OnLynxFile;
        _watcher.Renamed += OnLynxFile;
        _watcher.EnableRaisingEvents = true;
    }

    private void OnLynxFile(object sender, FileSystemEventArgs e)
    {
        // Runs on a watcher thread; files for other heats are ignored, and the burst of events
        // while a file is written keeps restarting the timer, so one import follows.
        if (_timing is null || !IsThisHeat(Path.GetFileNameWithoutExtension(e.Name ?? string.Empty), _timing)) return;
        _settle?.Dispose();
        _settle = new System.Threading.Timer(_ => Post(TakeInAsync), null, 800, Timeout.Infinite);
    }

    private static bool IsThisHeat(string name, HeatTimingContext t)
    {
        // The name must have exactly three integer parts equal to event, round and heat: "12-1-3"
        // and "012-01-03" match event 12, round 1, heat 3, but "12-1" and "12-1-3-x" do not.
        var parts = name.Split('-');
        return parts.Length == 3 && int.TryParse(parts[0], out var e) && e == t.EventNumber
            && int.TryParse(parts[1], out var r) && r == t.RoundNumber
            && int.TryParse(parts[2], out var h) && h == t.HeatNumber;
    }

    private async Task TakeInAsync()
    {
        // The automatic import skips silently when results cannot be entered, and read errors are
        // shown as a message instead of being thrown.
        if (!CanEnterResults) return;
        try { await ImportLynxAsync(); }
        catch (Exception ex) when (ex is IOException or FormatException or UnauthorizedAccessException)
        {
            TimingMessage = Loc.F("FinishLynx: the file could not be read yet ({0}).", ex.Message);
        }
    }

    /// <summary>
    /// Without a captured context the work runs straight on the timer thread; Run is async void, so
    /// it catches every exception and shows it in TimingMessage.
    /// </summary>
    private void Post(Func<Task> work)
    {
        async void Run(object? _)
        {
            try { await work(); } catch (Exception e) { TimingMessage = e.Message; }
        }
        if (_ui is null) Run(null);
        else _ui.Post(Run, null);
    }

    public void Dispose()
    {
        _watcher?.Dispose();
        _settle?.Dispose();
    }
    private string _timingMessage = string.Empty;

    public string TimingMessage { get => _timingMessage; private set => Set(ref _timingMessage, value); }

    public AsyncCommand SendToLynxCommand { get; }
    public AsyncCommand ImportLynxCommand { get; }
    public AsyncCommand ImportReactionsCommand { get; }

    /// <summary>
    /// Synchronous: it writes the start list and schedule from Rows in their current order and
    /// returns a completed task.
    /// </summary>
    private Task SendToLynxAsync()
    {
        var timing = _timing!;
        if (!timing.Settings.HasLynx)
        {
            TimingMessage = Loc.T("Set the FinishLynx folder first.");
            return Task.CompletedTask;
        }
        var heat = new LynxHeat(timing.EventNumber, timing.RoundNumber, timing.HeatNumber, Title,
            Rows.Select(x => new LynxAthlete(EvnoVik.Domain.Athletes.Bibs.Shown(x.Bib), x.Lane, x.LastName, x.FirstName, x.ClubText)).ToList());
        FinishLynxFormat.WriteFiles(timing.Settings.LynxFolder.Trim(), heat, DateTimeOffset.UtcNow);
        TimingMessage = Loc.T("Start list and schedule written to the FinishLynx folder.");
        Say(TimingMessage);
        return Task.CompletedTask;
    }

    private async Task ImportLynxAsync()
    {
        var timing = _timing!;
        if (!timing.Settings.HasLynx)
        {
            TimingMessage = Loc.T("Set the FinishLynx folder first.");
            return;
        }
        if (!CanEnterResults)
        {
            TimingMessage = Loc.T("Start the heat first: results can only be taken in while it is in progress.");
            return;
        }
        // The heat's result file is matched against the current rows to build the plan, and the
        // photo finish is sent only after the plan is applied.
        var plan = TimingImport.FromLynx(FinishLynxFormat.ReadResultFile(timing.Settings.LynxFolder.Trim(),
            timing.EventNumber, timing.RoundNumber, timing.HeatNumber),
            timing.EventNumber, timing.RoundNumber, timing.HeatNumber, Rows.ToList<ITimingTarget>());
        await ApplyPlanAsync(plan, "FinishLynx", "FinishLynx: {0} result(s) taken in{1}.");
        await SendPhotoFinishAsync(timing.Settings.LynxFolder.Trim(), timing.EventNumber, timing.RoundNumber, timing.HeatNumber);
    }

    /// <summary>Lähettää erän maalikuvan palvelimelle, jos se on muuttunut edellisen lähetyksen jälkeen;
    /// virheet eivät keskeytä tuontia.</summary>
    private async Task SendPhotoFinishAsync(string folder, int eventNumber, int roundNumber, int heatNumber)
    {
        var path = FinishLynxFormat.FindImageFile(folder, eventNumber, roundNumber, heatNumber);
        if (path is null) return;

        var written = File.GetLastWriteTimeUtc(path);
        // An image no newer than the last one sent is skipped, so repeated imports do not upload
        // it again.
        if (written <= _photoFinishSent) return;

        try
        {
            byte[] image;
            // The sharing flags let the file be read while another program still has it open for
            // writing or deletes it.
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var memory = new MemoryStream())
            {
                await file.CopyToAsync(memory);
                image = memory.ToArray();
            }
            await Api.SetPhotoFinishAsync(HeatId, image);
            // Updated only after a successful upload, so a failed upload is tried again on the
            // next import.
            _photoFinishSent = written;
            // Appends to the import summary, and Trim removes the leading space when the message
            // was empty.
            TimingMessage = $"{TimingMessage} {Loc.F("Photo finish picture {0} sent.", Path.GetFileName(path))}".Trim();
        }
        catch (Exception ex) when (ex is IOException or ApiException or HttpRequestException)
        {
            TimingMessage = $"{TimingMessage} {Loc.F("The photo finish picture was not sent: {0}", ex.Message)}".Trim();
        }
    }

    private async Task ImportReactionsAsync()
    {
        var timing = _timing!;
        if (!timing.Settings.HasReactime)
        {
            TimingMessage = Loc.T("Set the Reactime file first.");
            return;
        }
        if (!CanEnterResults)
        {
            TimingMessage = Loc.T("Start the heat first: results can only be taken in while it is in progress.");
            return;
        }
        var file = timing.Settings.ReactimeFile.Trim();
        // If the setting names a folder, the heat's .rif file is looked up inside it; otherwise
        // the setting is used as the file path.
        if (Directory.Exists(file)) file = ReactimeFormat.FindRifFile(file, timing.EventNumber, timing.RoundNumber, timing.HeatNumber);
        string text;
        using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
        using (var memory = new MemoryStream())
        {
            await stream.CopyToAsync(memory);
            text = FinishLynxFormat.Decode(memory.ToArray());
        }
        var plan = TimingImport.FromReactions(ReactimeFormat.Parse(text), Rows.ToList<ITimingTarget>());
        await ApplyPlanAsync(plan, "Reactime", "Reaction times: {0} taken in{1}.");
    }

    /// <summary>Näyttää juoksun tuulilukeman heti kun se saapuu.</summary>
    internal void ShowRaceWind(decimal wind)
    {
        // One decimal in invariant culture, so 2m shows as "2.0" and -0.4m as "-0.4" whatever the
        // display language is.
        HeatWindText = wind.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
    }

    private async Task ApplyPlanAsync(TimingPlan plan, string source, string summary)
    {
        var warnings = plan.Warnings.ToList();

        if (plan.Wind is { } measured)
        {
            // A wind reading in the plan is saved only when the heat is set as wind-measured.
            if (WindMeasured) await SaveWindAsync(measured);
        }

        var taken = 0;
        var reactions = new List<ReactionTimeInfo>();
        foreach (var change in plan.Changes)
        {
            try
            {
                // A change with a time submits a result, one with only a status sets the status,
                // and a reaction is collected either way and sent later in one batch.
                if (change.Milliseconds != null)
                {
                    await Api.SubmitTrackResultAsync(HeatId, change.HeatAthleteId, change.Milliseconds.Value,
                        change.Place, null, source: source);
                    taken++;
                }
                else if (change.Status != null)
                {
                    await Api.SetParticipationStatusAsync(HeatId, change.HeatAthleteId, change.Status.Value, change.Reason);
                    taken++;
                }
                if (change.ReactionMilliseconds is { } r)
                    reactions.Add(new ReactionTimeInfo(change.HeatAthleteId, r));
            }
            catch (ApiException ex) { warnings.Add($"{change.Athlete}: {ex.Message}"); }
        }
        if (reactions.Count > 0)
        {
            try
            {
                await Api.SetReactionTimesAsync(HeatId, reactions);
                // Reactions add to the count, so a change with both a time and a reaction counts
                // twice: three times plus four reactions gives 7.
                taken += reactions.Count;
            }
            catch (ApiException ex) { warnings.Add(ex.Message); }
        }

        await LoadAsync();
        // The summary receives the count and a warning suffix such as ", 2 warning(s): a; b", or
        // an empty suffix when there are no warnings.
        TimingMessage = Loc.F(summary, taken,
            warnings.Count == 0 ? string.Empty : Loc.F(", {0} warning(s): {1}", warnings.Count, string.Join("; ", warnings)));
        Say(TimingMessage);
    }

    public TrackRowViewModel? Selected
    {
        get => _selected;
        set
        {
            // Only a real change updates the hint and, for relays, rebuilds the legs of the newly
            // chosen team.
            if (Set(ref _selected, value))
            {
                OnPropertyChanged(nameof(EntryHint));
                if (IsRelay) ShowTheLegs();
            }
        }
    }

    /// <summary>
    /// The snapshot from the API is passed to Apply, which merges it into Rows.
    /// </summary>
    public override Task LoadAsync(CancellationToken ct = default) => LoadSnapshotAsync(() => Api.GetTrackHeatAsync(HeatId, ct), Apply);

    public override void RefreshLanguage()
    {
        base.RefreshLanguage();
        foreach (var row in Rows) row.RefreshTexts();
    }

    // ---- komennot suoraan näytöltä ----

    public async Task SubmitResultAsync(Guid heatAthleteId, long milliseconds, int? finishOrder, decimal? wind)
    {
        await Run(() => Api.SubmitTrackResultAsync(HeatId, heatAthleteId, milliseconds, finishOrder, wind));
        // Focus moves to the next row below with an empty time, or else to the row right after;
        // with rows A, B, C where B has a time, saving A focuses C.
        var index = Rows.ToList().FindIndex(x => x.HeatAthleteId == heatAthleteId);
        var next = Rows.Skip(index + 1).FirstOrDefault(x => x.TimeText.Length == 0) ?? Rows.ElementAtOrDefault(index + 1);
        if (next is not null) RequestFocus(next);
    }

    public Task SetStatusAsync(Guid heatAthleteId, ParticipationStatus status, string? reason = null)
        => Run(() => Api.SetParticipationStatusAsync(HeatId, heatAthleteId, status, reason));

    public Task SetOutOfCompetitionAsync(Guid heatAthleteId, bool outOfCompetition)
        => Run(() => Api.SetOutOfCompetitionAsync(HeatId, heatAthleteId, outOfCompetition));

    public async Task<FalseStartInfo?> FalseStartAsync(Guid heatAthleteId, string athleteText)
    {
        FalseStartInfo? result = null;
        // The result stays null unless the call returns one; only a warning that does not
        // disqualify is announced.
        await Run(async () => { result = await Api.FalseStartAsync(HeatId, heatAthleteId); });
        if (result is { Disqualified: false }) Say($"{athleteText}: {Loc.T("False start - a warning (combined events: one per race, TR 39.8.3). The next false start in this race disqualifies.")}");
        return result;
    }

    public Task ClearResultAsync(Guid heatAthleteId) => Run(() => Api.ClearTrackResultAsync(HeatId, heatAthleteId));

    /// <summary>
    /// Any status other than the three listed, including a heat without athletes, gets the last
    /// text.
    /// </summary>
    public string EntryHint => Status switch
    {
        global::EvnoVik.Desktop.Core.Api.HeatStatus.Ready => Loc.T("Start the heat (the button here or below), then the times can be entered."),
        global::EvnoVik.Desktop.Core.Api.HeatStatus.Closed => Loc.T("The heat is closed. To correct a time, open it for corrections."),
        global::EvnoVik.Desktop.Core.Api.HeatStatus.InProgress when Selected is null => Loc.T("Write the times in the table (Enter saves the line). Choose a runner in the table for a status."),
        global::EvnoVik.Desktop.Core.Api.HeatStatus.InProgress => string.Empty,
        _ => Loc.T("The heat has no athletes."),
    };

    public override void FocusFirst()
    {
        // Focuses the first row with an empty time, and only while results can be entered.
        if (!CanEnterResults) return;
        var first = Rows.FirstOrDefault(x => x.TimeText.Length == 0);
        if (first is not null) RequestFocus(first);
    }
    /// <summary>
    /// Set from each snapshot in Apply.
    /// </summary>
    public string Precision { get; private set; }

    public void Apply(TrackHeatInfo info)
    {
        Precision = info.Precision;
        // Rows are matched by HeatAthleteId: existing rows are updated in place, new athletes are
        // appended, and rows missing from the snapshot stay.
        foreach (var athlete in info.Athletes)
        {
            var row = Rows.FirstOrDefault(x => x.HeatAthleteId == athlete.HeatAthleteId);
            if (row is null) Rows.Add(new TrackRowViewModel(this, athlete));
            else row.Apply(athlete, false);
        }
        SetWind(info.WindMeasured, info.WindCanMeasure);
        SetHeatState(info.Status, info.ResultStatus);
        OnPropertyChanged(nameof(EntryHint));

        // Kohdistus vain kerran - ei joka lähetyksen jälkeisellä uudelleenlatauksella.
        if (!_focusedOnce && info.Status == global::EvnoVik.Desktop.Core.Api.HeatStatus.InProgress)
        {
            var first = Rows.FirstOrDefault(x => x.TimeText.Length == 0);
            // If every row already has a time, nothing is focused and the flag stays unset, so a
            // later load may still focus.
            if (first is not null)
            {
                _focusedOnce = true;
                RequestFocus(first);
            }
        }
    }

    public override string? DescribeAthlete(Guid heatAthleteId)
    {
        var row = Rows.FirstOrDefault(x => x.HeatAthleteId == heatAthleteId);
        // Gives "bib name" without outer spaces, or null for an id not in Rows.
        return row is null ? null : $"{row.Bib} {row.Name}".Trim();
    }

    protected override Task CloseOnServerAsync() => Api.CloseHeatAsync(HeatId);

    protected override void RefreshCommands()
    {
        base.RefreshCommands();
        // Each row's commands depend on the heat state, so they are refreshed along with the base
        // commands.
        foreach (var row in Rows) row.RefreshCommands();
    }
}
