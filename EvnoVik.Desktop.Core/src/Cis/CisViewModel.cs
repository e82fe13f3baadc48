/*
 * Connects to a server through the injected factory, lists its competitions, and for the selected
 * competition shows the stadium timetable, the heats running now and the results of one chosen
 * round. Control runs from ConnectAsync to SelectCompetitionAsync, then RefreshAsync and
 * RefreshNowAsync, which ends in LoadRoundAsync. The chosen round follows the last running heat
 * until the user picks one by hand, and then stays put while it exists. JSON fingerprints of each
 * reply let an unchanged reply skip rebuilding the collections. Favourites are held per
 * competition, and failures from commands and fire-and-forget work are shown in Status.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text.Json;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Desktop.Core.Results;

namespace EvnoVik.Desktop.Core.Cis;

/// <summary>View model of the Call Into Stadium page.</summary>
public sealed class CisViewModel : ObservableObject
{
    /// <summary>
    /// Builds a source for the trimmed server URL; called again on every connect, replacing the
    /// previous source.
    /// </summary>
    private readonly Func<string, ICisSource> _connect;
    /// <summary>
    /// Yields the favourites for a competition id; asked again each time a competition is selected.
    /// </summary>
    private readonly Func<Guid, IFavouriteStore> _favouriteStore;
    private ICisSource? _source;
    private IFavouriteStore? _favourites;
    private CompetitionInfo? _competition;
    /// <summary>The round the user has opened.  Left alone while they are pointing at round
    /// results, because they went to do that and should not be pulled anywhere.</summary>
    private CisTimetableItem? _chosen;
    /// <summary>
    /// Set by ChooseAsync and cleared only by SelectCompetitionAsync; while true, a refresh no
    /// longer moves _chosen to the live heat.
    /// </summary>
    private bool _chosenByHand;
    private bool _showSummary;
    /// <summary>
    /// Guards RefreshAsync so that two refreshes never rebuild the collections at the same time.
    /// </summary>
    private bool _refreshing;
    /// <summary>
    /// Fingerprints of the last applied snapshot and round reply; setting one to null forces the
    /// next reply to be applied.
    /// </summary>
    private string? _lastCis, _lastRound, _lastLanguage;
    private string _serverUrl = string.Empty;
    private string _status = string.Empty, _roundTitle = string.Empty;
    /// <summary>
    /// Heats running in the latest snapshot; the board reads it through a delegate, so replacing it
    /// here is seen there.
    /// </summary>
    private IReadOnlyList<CisHeatInfo> _running = Array.Empty<CisHeatInfo>();

    public ObservableCollection<CompetitionInfo> Competitions { get; } = new();
    public ObservableCollection<CisTimetableItem> Timetable { get; } = new();
    public ObservableCollection<CisRowViewModel> Summary { get; } = new();
    public ObservableCollection<CisHeatGroup> Heats { get; } = new();
    public ObservableCollection<CisHeatCard> Running { get; } = new();
    private string _summaryTitle = string.Empty, _summaryLaneTitle = string.Empty, _summaryAttemptsTitle = string.Empty;

    public CisViewModel(Func<string, ICisSource> connect, Func<Guid, IFavouriteStore> favouriteStore)
    {
        _connect = connect;
        _favouriteStore = favouriteStore;
        // Connect is enabled only when the URL has some non-blank text; failures of each async
        // command are passed to Report.
        ConnectCommand = new AsyncCommand(ConnectAsync, () => ServerUrl.Trim().Length > 0, Report);
        RefreshCommand = new AsyncCommand(RefreshAsync, () => _competition is not null, Report);
        ToggleFavouriteCommand = new DelegateCommand<string>(ToggleFavourite);

        // The big board.
        Board = new BigBoardViewModel(() => _source, () => _running);
        // Enabled only while something is running; RefreshNowAsync re-raises CanExecuteChanged
        // after each snapshot.
        BoardLiveCommand = new AsyncCommand(SendLiveToBoardAsync, () => _running.Count > 0, Report);
        BoardSummaryCommand = new AsyncCommand(() => SendToBoardAsync(false), () => _chosen is not null, Report);
        BoardTopThreeCommand = new AsyncCommand(() => SendToBoardAsync(true), () => _chosen is not null, Report);

        // The language is global, so switching it here switches it everywhere; this page then reloads.
        SetLanguageCommand = new DelegateCommand<string>(code =>
        {
            // A null code falls back to English.
            Loc.Instance.SetLanguage(code ?? Loc.English);
            // Goes through Fire because this command is synchronous; a failed refresh ends up in
            // Status.
            Fire(RefreshAsync);
        });
    }

    public DelegateCommand<string> SetLanguageCommand { get; }

    /// <summary>The second screen that can follow the page.</summary>
    public BigBoardViewModel Board { get; }

    public AsyncCommand BoardSummaryCommand { get; }
    public AsyncCommand BoardTopThreeCommand { get; }
    public AsyncCommand BoardLiveCommand { get; }

    /// <summary>Put the round that is on now onto the big board.</summary>
    private Task SendLiveToBoardAsync()
    {
        // The round being looked at if it is on the field; otherwise the latest on the field.
        var chosen = _chosen;
        // Example: running heats A then B; if the chosen round matches A, A is sent; if it matches
        // neither, or nothing is chosen, B is sent.
        var heat = chosen is null
            ? _running.LastOrDefault()
            : _running.FirstOrDefault(h => h.EventId == chosen.Row.CompetitionEventId && h.RoundNumber == chosen.Row.RoundNumber)
                ?? _running.LastOrDefault();
        if (heat is null)
            return Task.CompletedTask;

        // The timetable title is preferred; if the round is not in the timetable the heat's event
        // name is shown instead.
        var item = Timetable.FirstOrDefault(t => t.Row.CompetitionEventId == heat.EventId && t.Row.RoundNumber == heat.RoundNumber);
        Board.Competition = _competition?.Name ?? string.Empty;
        return Board.ShowLiveAsync(heat.EventId, heat.RoundNumber, item?.Title ?? heat.EventName);
    }

    private Task SendToBoardAsync(bool topThree)
    {
        if (_chosen is null) return Task.CompletedTask;
        Board.Competition = _competition?.Name ?? string.Empty;
        return Board.ShowAsync(_chosen.Row.CompetitionEventId, _chosen.Row.RoundNumber, _chosen.Title,
            topThree);
    }

    public string ServerUrl
    {
        get => _serverUrl;
        // Re-evaluates the connect button, whose enabled state depends on this text.
        set { if (Set(ref _serverUrl, value)) ConnectCommand.RaiseCanExecuteChanged(); }
    }

    public string SummaryLaneTitle
    {
        get => _summaryLaneTitle;
        private set => Set(ref _summaryLaneTitle, value);
    }

    public string SummaryAttemptsTitle
    {
        get => _summaryAttemptsTitle;
        private set => Set(ref _summaryAttemptsTitle, value);
    }

    public string SummaryTitle
    {
        get => _summaryTitle;
        private set => Set(ref _summaryTitle, value);
    }

    public bool ShowSummary
    {
        get => _showSummary;
        private set => Set(ref _showSummary, value);
    }

    public string RoundTitle
    {
        get => _roundTitle;
        private set => Set(ref _roundTitle, value);
    }

    public string Status
    {
        get => _status;
        private set => Set(ref _status, value);
    }

    public AsyncCommand ConnectCommand { get; }
    public AsyncCommand RefreshCommand { get; }
    public DelegateCommand<string> ToggleFavouriteCommand { get; }

    public CompetitionInfo? Competition
    {
        get => _competition;
        // Null and the current value are ignored; the selection runs through Fire so the binding
        // does not wait, and Competition changes only once SelectCompetitionAsync assigns it.
        set { if (value is not null && !Equals(value, _competition)) Fire(() => SelectCompetitionAsync(value)); }
    }

    /// <summary>A freshly picked competition forgets what it was showing.</summary>
    public async Task SelectCompetitionAsync(CompetitionInfo competition)
    {
        _competition = competition;
        // Clearing both fingerprints makes the next snapshot and round reply rebuild everything,
        // even if identical to the old competition's.
        _lastCis = null;
        _lastRound = null;
        _chosen = null;
        // A new competition starts by following the live heat again.
        _chosenByHand = false;
        // Each competition has its own favourites.
        _favourites = _favouriteStore(competition.Id);
        OnPropertyChanged(nameof(Competition));
        RefreshCommand.RaiseCanExecuteChanged();
        await RefreshAsync();
    }

    public CisTimetableItem? Chosen
    {
        get => _chosen;
        // Same pattern as Competition: null and the current item are ignored and the work runs
        // through Fire.
        set { if (value is not null && !Equals(value, _chosen)) Fire(() => ChooseAsync(value)); }
    }

    /// <summary>The person picking a round is reading round results, so leave them on it.</summary>
    public async Task ChooseAsync(CisTimetableItem item)
    {
        _chosen = item;
        // From now on refreshes keep this round instead of jumping to the live heat.
        _chosenByHand = true;
        OnPropertyChanged(nameof(Chosen));
        BoardSummaryCommand.RaiseCanExecuteChanged();
        BoardTopThreeCommand.RaiseCanExecuteChanged();
        await LoadRoundAsync();
    }

    public async Task ConnectAsync()
    {
        _source = _connect(ServerUrl.Trim());
        var competitions = await _source.CompetitionsAsync();
        Competitions.Clear();
        // Running competitions come first, then the rest by newest start date.
        foreach (var competition in competitions.OrderByDescending(x => x.State == CompetitionState.Running)
                                                 .ThenByDescending(x => x.StartDate))
            Competitions.Add(competition);
        Status = Loc.F("{0} competition(s).", Competitions.Count);

        // Pick whatever is running now; under CIS that is what you come here to watch.
        var current = Competitions.FirstOrDefault(x => x.State == CompetitionState.Running) ?? Competitions.FirstOrDefault();
        if (current is not null) await SelectCompetitionAsync(current);
    }

    public async Task RefreshAsync()
    {
        // A refresh asked for while one is running is dropped, not queued; one whose competition
        // was changed meanwhile is done again for the new one.
        if (_source is null || _competition is not { } competition || _refreshing) return;
        _refreshing = true;
        try { await RefreshNowAsync(competition); } finally { _refreshing = false; }
        // Example: a refresh for X is in progress when Y is selected; Y's refresh returns at once
        // because of _refreshing, so when X's finishes the competition differs and it runs again
        // for Y.
        if (!Equals(competition, _competition)) await RefreshAsync();
    }

    private async Task RefreshNowAsync(CompetitionInfo competition)
    {
        var cis = await _source!.CisAsync(competition.Id);
        // A snapshot for a competition left while the request was pending is discarded.
        if (!Equals(competition, _competition)) return;
        _running = cis.Running;
        BoardLiveCommand.RaiseCanExecuteChanged();
        // The language is part of the fingerprint, so switching language rebuilds the localized
        // texts even when the data is the same.
        var fingerprint = JsonSerializer.Serialize(cis) + Loc.Instance.Language;
        // With an unchanged snapshot the chosen round is still reloaded, since its results come
        // from a separate request with its own fingerprint.
        if (fingerprint == _lastCis && _lastLanguage == Loc.Instance.Language) { await LoadRoundAsync(); Status = Loc.F("Updated {0:HH:mm:ss}.", DateTime.Now); return; }
        _lastCis = fingerprint;
        _lastLanguage = Loc.Instance.Language;

        Timetable.Clear();
        foreach (var row in cis.Timetable)
            Timetable.Add(new CisTimetableItem(row, cis.Running.Any(x => x.EventId == row.CompetitionEventId && x.RoundNumber == row.RoundNumber)));

        Running.Clear();
        foreach (var heat in cis.Running) Running.Add(Card(heat));

        // Unless the user picked a round, follow the heat the stadium is on; otherwise keep the
        // round being looked at while it still exists.
        var keep = _chosen is null ? null : Timetable.FirstOrDefault(x =>
            x.Row.CompetitionEventId == _chosen.Row.CompetitionEventId && x.Row.RoundNumber == _chosen.Row.RoundNumber);
        // The last running heat counts as the live one, as in SendLiveToBoardAsync.
        var live = !_chosenByHand && cis.Running.Count > 0 ? cis.Running[^1] : null;
        var target = live is null ? null : Timetable.FirstOrDefault(x =>
            x.Row.CompetitionEventId == live.EventId && x.Row.RoundNumber == live.RoundNumber);
        // The live round wins; otherwise the previously chosen round if it still exists; otherwise
        // null, which clears the round panels.
        _chosen = target ?? keep;
        OnPropertyChanged(nameof(Chosen));
        BoardSummaryCommand.RaiseCanExecuteChanged();
        BoardTopThreeCommand.RaiseCanExecuteChanged();
        await LoadRoundAsync();
        Status = Loc.F("Updated {0:HH:mm:ss}.", DateTime.Now);
    }

    private async Task LoadRoundAsync()
    {
        // Without a source or a chosen round the panels are emptied and the fingerprint reset, so
        // the next choice is always applied.
        if (_source is null || _chosen is not { } chosen) { _lastRound = null; Summary.Clear(); Heats.Clear(); RoundTitle = string.Empty; return; }
        var results = await _source.RoundAsync(chosen.Row.CompetitionEventId, chosen.Row.RoundNumber);
        // A reply for a round left while it was on its way is dropped; the newer choice loads its own.
        if (!Equals(chosen, _chosen)) return;
        // Event, round and language prefix the reply, so an identical reply for a different round
        // or language is not mistaken for the current one.
        var fingerprint = $"{chosen.Row.CompetitionEventId}/{chosen.Row.RoundNumber}/{Loc.Instance.Language}/" + JsonSerializer.Serialize(results);
        if (fingerprint == _lastRound) return;
        _lastRound = fingerprint;
        Summary.Clear();
        Heats.Clear();
        var round = results.Round;
        // Track and relay rounds use heats and lanes; all other disciplines use flights and
        // attempts.
        var track = round.Discipline is DisciplineType.Track or DisciplineType.Relay;
        RoundTitle = chosen.Title;
        // The summary is only built and shown when the round has more than one heat.
        ShowSummary = round.Heats.Count > 1;
        SummaryTitle = Loc.T(track ? "Summary of all heats" : "Summary of all flights");
        SummaryLaneTitle = track ? Loc.T("Lane") : string.Empty;
        SummaryAttemptsTitle = track ? string.Empty : Loc.T("Attempts");
        if (ShowSummary)
            foreach (var row in results.Summary) Summary.Add(new(row, IsFavourite(row.Bib), track));

        foreach (var heat in round.Heats)
        {
            var noun = Loc.T(track ? "heat" : "flight");
            var word = heat.Status switch { HeatStatus.InProgress => Loc.T("In progress"), HeatStatus.Closed => Loc.T("Closed"), HeatStatus.Ready => Loc.T("Ready"), _ => string.Empty };
            // Capitalises the first letter of the translated noun, e.g. "heat" and 2 give "Heat
            // 2"; the noun must not be empty.
            var title = $"{char.ToUpper(noun[0])}{noun[1..]} {heat.Number}";
            var detail = word.Length > 0 ? " - " + word : string.Empty;
            // Example: a bar at 185 adds " - Bar " plus 185 as Measure.Format writes it.
            if (heat.BarHeightCentimetres is int centimetres) detail += " - " + Loc.T("Bar") + " " + Measure.Format(centimetres);
            // With a height grid, each row gets one cell per grid height: the mark at the same
            // index or empty, highlighted when that height is the current bar, flagged when its
            // formatted text equals the athlete's start height.
            if (heat.GridHeights is { Count: > 0 } grid)
            {
                var barNow = heat.BarHeightCentimetres;
                Heats.Add(new(title + detail, heat.Rows.Select(r => new CisRowViewModel(r, IsFavourite(r.Bib), track,
                    grid.Select((h, i) => new CisHeightCell(
                        r.HeightMarks is { } marks && i < marks.Count ? marks[i] : string.Empty,
                        h == barNow,
                        Measure.Format(h) == r.StartHeight))
                         .ToList())).ToList(), HeightsText(heat.BarSchedule, barNow),
                    grid.Select(h => new CisHeightCell(Measure.Format(h), h == barNow, false)).ToList(),
                    Loc.T("Start height"), string.Empty));
            }
            else if (!track)
            {
                // Without a height grid, rebuild the columns from each athlete's own attempts;
                // unequal attempt counts leave empty trailing cells rather than shifting
                // every row out of line with the head.
                var attempts = heat.Rows.Select(r => Attempts(r.Attempts)).ToList();
                // At least three columns: attempt counts 2, 5 and 4 give 5 columns; no rows or no
                // attempts give 3.
                var columns = Math.Max(attempts.Select(a => a.Count).DefaultIfEmpty(0).Max(), 3);
                // Head cells are numbered 1 to columns with invariant culture; each row is padded
                // with empty cells up to the same count.
                Heats.Add(new(title + detail, heat.Rows.Select((r, n) => new CisRowViewModel(r, IsFavourite(r.Bib), track,
                    Enumerable.Range(0, columns).Select(i => new CisHeightCell(i < attempts[n].Count ? attempts[n][i] : string.Empty, false, false)).ToList())).ToList(),
                    string.Empty, Enumerable.Range(1, columns).Select(i => new CisHeightCell(i.ToString(System.Globalization.CultureInfo.InvariantCulture), false, false)).ToList(),
                    string.Empty, string.Empty));
            }
            else
                Heats.Add(new(title + detail, heat.Rows.Select(r => new CisRowViewModel(r, IsFavourite(r.Bib), track)).ToList(), string.Empty, null, string.Empty, Loc.T("Lane")));
        }
    }

    /// <summary>
    /// Builds the card for one running heat from the snapshot, with favourites marked from the
    /// current store.
    /// </summary>
    private CisHeatCard Card(CisHeatInfo heat)
    {
        var track = heat.Discipline is DisciplineType.Track or DisciplineType.Relay;
        // The heat or flight number is added only when the round has more than one.
        var title = heat.HeatCount <= 1 ? heat.EventName : $"{heat.EventName} - {Loc.T(track ? "heat" : "flight")} {heat.HeatNumber}";
        // Detail prefers the round, then the bar, then "In progress" for track; otherwise it is
        // empty.
        var detail = heat.Round is not null ? Loc.T("Round") + " " + heat.Round
                     : heat.Bar is not null ? Loc.T("Bar") + " " + heat.Bar
                     : track ? Loc.T("In progress") : string.Empty;
        var lines = new List<CisAthleteLine>();
        // Lines always come in the order last, up now, next, each present only when the snapshot
        // has it.
        if (heat.Last is { } last) lines.Add(new(Loc.T("Last"), last, IsFavourite(last.Bib)));
        if (heat.Now is { } now) lines.Add(new(Loc.T("Up now"), now, IsFavourite(now.Bib), isNow: true));
        if (heat.Next is { } next) lines.Add(new(Loc.T("Next"), next, IsFavourite(next.Bib)));
        var note = heat.Mark switch
        {
            CisMark.EndOfRound => Loc.T("End of the round"),
            CisMark.Regroup => Loc.T("Regroup: the best eight in reverse order"),
            CisMark.BarUp => Loc.T("The bar goes up"),
            CisMark.EndOfFlight => Loc.T("End of the flight"),
            _ => null,
        };
        // Each athlete starting later is written as bib, name and result, trimmed when the
        // trailing parts are empty.
        var later = heat.StartingLater is { Count: > 0 } warm
            ? Loc.T("Starting later") + ": " + string.Join(", ", warm.Select(a => $"{Domain.Athletes.Bibs.Shown(a.Bib)} {a.Name} {a.Result}".Trim()))
            : string.Empty;
        // With no clock the text is null and the state empty.
        return new(heat.EventId, heat.RoundNumber, title, detail, lines, note, heat.Clock?.Text, heat.Clock?.State ?? string.Empty, HeightsText(heat.Heights, heat.BarCentimetres), later);
    }

    /// <summary>The attempts stand on one line, separated by two spaces; no attempt is written
    /// with two separating spaces, which makes the gap a reliable boundary.</summary>
    private static IReadOnlyList<string> Attempts(string? text) => string.IsNullOrWhiteSpace(text)
        ? Array.Empty<string>()
        : text.Split("  ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>The bar raises on one line, with the height the bar is at in brackets.</summary>
    public static string HeightsText(IReadOnlyList<int>? heights, int? bar)
        => heights is null || heights.Count == 0
            ? string.Empty
            : Loc.T("Bar raises") + ": " + string.Join("  ", heights.Select(h =>
                h == bar ? "[" + Measure.Format(h) + "]" : Measure.Format(h)));

    /// <summary>
    /// An empty or null bib is never a favourite, and nothing is before a competition selects a
    /// store.
    /// </summary>
    private bool IsFavourite(string? bib) => bib is { Length: > 0 } && (_favourites?.Contains(bib) ?? false);

    private void ToggleFavourite(string? bib)
    {
        // Ignored before a competition is selected, since there is no store yet.
        if (string.IsNullOrWhiteSpace(bib) || _favourites is null) return;
        _favourites.Toggle(bib);
        var now = _favourites.Contains(bib);
        // Updates the flag on existing rows and lines instead of rebuilding, so every place that
        // bib appears changes at once.
        foreach (var row in Summary.Concat(Heats.SelectMany(x => x.Rows)).Where(r => r.Bib == bib)) row.IsFavourite = now;
        foreach (var line in Running.SelectMany(x => x.Lines).Where(l => l.Bib == bib)) line.IsFavourite = now;
    }

    /// <summary>
    /// async void so setters and commands can start work without awaiting it; exceptions are caught
    /// here because none may escape an async void method.
    /// </summary>
    private async void Fire(Func<Task> work)
    {
        try { await work(); } catch (Exception ex) { Report(ex); }
    }

    /// <summary>
    /// Network failures and timeouts show a fixed localized message; any other exception shows its
    /// own message.
    /// </summary>
    private void Report(Exception ex) =>
        Status = ex is HttpRequestException or TaskCanceledException
            ? Loc.T("Cannot reach the server; trying again.")
            : ex.Message;
}
