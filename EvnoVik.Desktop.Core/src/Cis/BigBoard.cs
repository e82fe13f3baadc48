namespace EvnoVik.Desktop.Core.Cis;

using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Domain.Athletes;
using EvnoVik.Domain.Clubs;
using ClubNames = EvnoVik.Domain.Clubs.ClubNames;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

/// <summary>One line of the Big Board data.</summary>
public sealed record BigBoardLine(string Place, string Bib, string Name, string Club, string Result, string Note);

/// <summary>One medal of the Big Board's podium slide.</summary>
public sealed record BigBoardMedal(string Place, string Name, string Club, string Result);

/// <summary>
/// What the Big Board shows, and on which monitor. The data are reread from the control module
/// even when the window is closed; otherwise opening a closed window would look empty before the first read.
/// </summary>
public sealed class BigBoardViewModel : ObservableObject, IDisposable
{
    private const int LinesPerPage = 10;

    private readonly Func<ICisSource> _source;
    private readonly Func<IReadOnlyList<CisHeatInfo>> _running;
    private readonly Timer _timer;
    private (Guid EventId, int Round)? _shown;
    private bool _isOpen;
    private bool _loading;
    private int _page;
    private BigBoardLine? _now;
    private BigBoardLine? _next;
    private BigBoardLine? _last;
    /// <summary>
    /// Captured when the view model is built. It must be built on the UI thread for bound
    /// collections to be changed there. Without a context, ticks run directly on the timer thread.
    /// </summary>
    private readonly SynchronizationContext? _ui = SynchronizationContext.Current;
    private string _layout = "blank";
    private string _title = string.Empty;
    private string _subtitle = string.Empty;
    private string _pageText = string.Empty;
    private string _line1 = string.Empty;
    private string _line2 = string.Empty;
    private string _competition = string.Empty;
    private string _monitor = string.Empty;
    private List<BigBoardLine> _all = [];
    private DateTime _pageAt = DateTime.UtcNow;
    private DateTime _readAt = DateTime.MinValue;

    public ObservableCollection<string> Monitors { get; } = [];

    private string _shownText = "-";
    private string _liveDetail = string.Empty;

    private string _liveClock = string.Empty;
    private string _liveClockState = string.Empty;
    private string _liveMark = string.Empty;

    public ObservableCollection<BigBoardLine> Lines { get; } = [];

    public ObservableCollection<BigBoardMedal> Podium { get; } = [];

    public BigBoardViewModel(Func<ICisSource> source, Func<IReadOnlyList<CisHeatInfo>>? running = null)
    {
        _source = source;
        // Without this source no heat is ever found, so the live layout always shows the event as
        // finished.
        _running = running ?? (() => []);
        OpenCommand = new DelegateCommand<object?>(_ => OpenRequested?.Invoke(this, EventArgs.Empty));
        CloseCommand = new DelegateCommand<object?>(_ => CloseRequested?.Invoke(this, EventArgs.Empty));

        TextCommand = new DelegateCommand<object?>(_ =>
        {
            // Clearing the round also makes a read still in flight discard its result.
            _shown = null;
            Layout = "text";
            Shown = Loc.T("Own text");
        });
        BlankCommand = new DelegateCommand<object?>(_ =>
        {
            _shown = null;
            Layout = "blank";
            Shown = Loc.T("Blank");
        });

        // The timer fires on a pool thread; every tick is posted to the captured context, so reads
        // and collection changes happen there. The returned task is discarded, so a tick never
        // waits for the previous one.
        _timer = new Timer(_ => Post(() => _ = TickAsync()), null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    public event EventHandler? OpenRequested;

    public event EventHandler? CloseRequested;

    public DelegateCommand<object?> OpenCommand { get; }

    public DelegateCommand<object?> CloseCommand { get; }

    public DelegateCommand<object?> TextCommand { get; }

    public DelegateCommand<object?> BlankCommand { get; }

    /// <summary>
    /// Puts the event running now on the board: the chosen round with its athletes, clock
    /// and the standings so far.
    /// </summary>
    public async Task ShowLiveAsync(Guid eventId, int round, string title)
    {
        _shown = (eventId, round);
        Title = title;
        Layout = "live";
        Shown = Loc.T("The event running now") + ": " + title;
        // The clock and athletes come from the running heats without a network read, so they
        // appear before the standings have been read.
        UpdateLive();
        await ReadAsync();
    }

    private void UpdateLive()
    {
        if (Layout != "live" || _shown is not { } shown)
        {
            return;
        }

        // The heat now running is the very round that is shown; if the event has run its
        // course, the board shows it as finished.
        var heat = _running().FirstOrDefault(h => h.EventId == shown.EventId && h.RoundNumber == shown.Round);
        Now = ToLine(heat?.Now);
        Next = ToLine(heat?.Next);
        Last = ToLine(heat?.Last);
        // No matching heat means the round is no longer running.
        LiveDetail = heat is null ? Loc.T("Finished")
            : heat.Round is not null ? Loc.T("Round") + " " + heat.Round
            : heat.Bar is not null ? Loc.T("Bar") + " " + heat.Bar : string.Empty;

        LiveClock = heat?.Clock?.Text ?? string.Empty;
        LiveClockState = heat?.Clock?.State ?? string.Empty;
        LiveMark = heat?.Mark switch
        {
            CisMark.EndOfRound => Loc.T("End of the round"),
            CisMark.Regroup => Loc.T("Regroup: the best eight in reverse order"),
            CisMark.BarUp => Loc.T("The bar goes up"),
            CisMark.EndOfFlight => Loc.T("End of the flight"),
            _ => string.Empty
        };
    }

    internal static BigBoardLine? ToLine(CisAthleteInfo? a) => a is null
        ? null
        : new BigBoardLine(a.Rank, Bibs.Shown(a.Bib), a.Name, ClubNames.Short(a.Club), a.Result, string.Empty);

    public string Layout
    {
        get => _layout;
        private set => Set(ref _layout, value);
    }

    public string Monitor
    {
        get => _monitor;
        set => Set(ref _monitor, value ?? string.Empty);
    }

    /// <summary>Whether the board is shown; closed by default.</summary>
    public bool IsOpen
    {
        get => _isOpen;
        set => Set(ref _isOpen, value);
    }

    public string Competition
    {
        get => _competition;
        set => Set(ref _competition, value ?? string.Empty);
    }

    /// <summary>What the board is showing now, in words.</summary>
    public string Shown
    {
        get => _shownText;
        private set => Set(ref _shownText, value);
    }

    public string Title
    {
        get => _title;
        private set => Set(ref _title, value);
    }

    public string Subtitle
    {
        get => _subtitle;
        private set => Set(ref _subtitle, value);
    }

    public string PageText
    {
        get => _pageText;
        private set => Set(ref _pageText, value);
    }

    public BigBoardLine? Now
    {
        get => _now;
        private set => Set(ref _now, value);
    }

    public BigBoardLine? Next
    {
        get => _next;
        private set => Set(ref _next, value);
    }

    public BigBoardLine? Last
    {
        get => _last;
        private set => Set(ref _last, value);
    }

    public string LiveDetail
    {
        get => _liveDetail;
        private set => Set(ref _liveDetail, value);
    }

    public string LiveClock
    {
        get => _liveClock;
        private set => Set(ref _liveClock, value);
    }

    public string LiveClockState
    {
        get => _liveClockState;
        private set => Set(ref _liveClockState, value);
    }

    public string LiveMark
    {
        get => _liveMark;
        private set => Set(ref _liveMark, value);
    }

    public string Line1
    {
        get => _line1;
        set => Set(ref _line1, value ?? string.Empty);
    }

    public string Line2
    {
        get => _line2;
        set => Set(ref _line2, value ?? string.Empty);
    }

    /// <summary>
    /// Puts a round on the board: the results so far, or the steps of the victory ceremony.
    /// </summary>
    public async Task ShowAsync(Guid eventId, int round, string title, bool topThree)
    {
        _shown = (eventId, round);
        Title = title;
        // A newly chosen round starts on its first page and keeps it for the full page time.
        _page = 0;
        _pageAt = DateTime.UtcNow;
        Layout = topThree ? "top3" : "summary";
        Shown = Loc.T(topThree ? "The three best" : "Summary of the round chosen") + ": " + title;
        await ReadAsync();
    }

    /// <summary>
    /// The update once a second: a reread of the data every five seconds, and turning the pages of the summary table.
    /// </summary>
    private async Task TickAsync()
    {
        // Own text and blank clear the round, which stops the rereads.
        if (_shown is not null && DateTime.UtcNow - _readAt > TimeSpan.FromSeconds(5))
        {
            await ReadAsync();
        }

        UpdateLive();

        // Only the summary turns pages, every eight seconds.
        if (Layout == "summary" && DateTime.UtcNow - _pageAt > PageTime)
        {
            _pageAt = DateTime.UtcNow;
            _page++;
            ShowPage();
        }
    }

    private async Task ReadAsync()
    {
        // A tick that arrives while a read is still in flight is skipped rather than starting a
        // second, overlapping read.
        if (_shown is not { } shown || _source() is not { } source || _loading)
        {
            return;
        }

        _loading = true;
        // Stamped before the await, so the five-second interval counts from the start of a read. A
        // failed read also waits five seconds before the next try.
        _readAt = DateTime.UtcNow;
        try
        {
            var board = await source.RoundAsync(shown.EventId, shown.Round);
            // Another round may have been chosen while this one was being read.
            if (_shown != shown)
            {
                return;
            }

            var round = board.Round;
            var byHeat = round.Discipline is DisciplineType.Track or DisciplineType.Relay;
            // The combined summary is used only when the round has several heats. With one heat,
            // or no summary, the rows of all heats are simply concatenated.
            IReadOnlyList<ResultRowInfo> rows = board.Summary.Count > 0 && round.Heats.Count > 1
                ? board.Summary
                : round.Heats.SelectMany(h => h.Rows).ToList();

            _all = rows.Select(r => new BigBoardLine(
                r.Rank?.ToString() ?? string.Empty, Bibs.Shown(r.Bib),
                r.Members.Length > 0 ? r.Name + " (" + r.Members + ")" : r.Name,
                ClubNames.Short(r.Club), r.Result, r.Note))
                .OrderBy(l => int.TryParse(l.Place, out var n) ? n : int.MaxValue).ToList();

            // On the board everything is phrased as a summary of all heats / all flights,
            // which makes it obvious that those who have not gone yet are not missing.
            Subtitle = Layout == "live" ? Loc.T("Now")
                : Layout == "top3" ? Loc.T("Victory ceremony")
                : Loc.T(round.Heats.Count <= 1 ? "Results" : byHeat ? "Summary of all heats" : "Summary of all flights")
                + (round.AllClosed ? string.Empty : " (" + Loc.T("provisional") + ")");

            if (Layout == "top3")
            {
                ShowPodium();
            }
            else if (Layout == "live")
            {
                ShowStandings();
            }
            else
            {
                ShowPage();
            }
        }
        catch (Exception ex) when (ex is System.Net.Http.HttpRequestException or TaskCanceledException or InvalidOperationException)
        {
            // The module may not be running, or the round may not exist; the board
            // will be updated when there is something to show.
        }
        finally
        {
            // Cleared on every exit, including the early return for a changed round and the caught
            // errors. Otherwise no read would ever run again.
            _loading = false;
        }
    }

    private void ShowPage()
    {
        if (Layout != "summary")
        {
            return;
        }

        // Rounds up: 23 lines give 3 pages, 20 give 2. An empty list still counts as one (empty)
        // page.
        var pages = Math.Max(1, (_all.Count + LinesPerPage - 1) / LinesPerPage);
        // Turns the ever-increasing page counter back to the first page, and pulls it into range
        // if a reread shortened the list.
        _page %= pages;
        var page = _all.Skip(_page * LinesPerPage).Take(LinesPerPage).ToList();
        // Records compare by value, so the collection is rebuilt only when the page really
        // changed. This avoids redrawing the board after every reread.
        if (!page.SequenceEqual(Lines))
        {
            Lines.Clear();
            foreach (var line in page)
            {
                Lines.Add(line);
            }
        }

        // For example "2 / 3". No page count is shown when everything fits on one page.
        PageText = pages > 1 ? $"{_page + 1} / {pages}" : string.Empty;
    }

    private void ShowStandings()
    {
        // The provisional standings so far: the first eight places, and the first
        // eight lines when no place has been set yet.
        var placed = _all.Where(l => l.Place.Length > 0).Take(8).ToList();
        var page = placed.Count > 0 ? placed : _all.Take(8).ToList();
        if (!page.SequenceEqual(Lines))
        {
            Lines.Clear();
            foreach (var line in page)
            {
                Lines.Add(line);
            }
        }

        PageText = string.Empty;
    }

    private void ShowPodium()
    {
        BigBoardMedal Step(string place)
        {
            // Tied athletes share a place and a step. Their names are joined and their clubs
            // listed once each. A place nobody holds gives a step with empty text.
            var winners = _all.Where(l => l.Place == place).ToList();
            return new BigBoardMedal(
                place,
                string.Join(" / ", winners.Select(w => w.Name)),
                string.Join(" / ", winners.Select(w => w.Club).Distinct()),
                winners.FirstOrDefault()?.Result ?? string.Empty);
        }

        // Second, first, third: the left-to-right order of the steps on a podium.
        var stand = (new[] { Step("2"), Step("1"), Step("3") }).ToList();
        if (!stand.SequenceEqual(Podium))
        {
            Podium.Clear();
            foreach (var step in stand)
            {
                Podium.Add(step);
            }
        }

        PageText = string.Empty;
    }

    private void Post(Action action)
    {
        if (_ui is null)
        {
            action();
            return;
        }

        _ui.Post(_ => action(), null);
    }

    public void Dispose() => _timer.Dispose();

    private static readonly TimeSpan PageTime = TimeSpan.FromSeconds(8);
}
