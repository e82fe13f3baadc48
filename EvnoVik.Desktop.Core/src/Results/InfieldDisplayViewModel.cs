using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Desktop.Core.Timing;
using EvnoVik.Domain.Clubs;

namespace EvnoVik.Desktop.Core.Results;

/// A second-monitor window for reading the result from beside the bar.
///
/// It shows the athlete whose turn it is (name, bib, attempt number and bar),
/// the mark just taken, the standings, the clock or the operator's own text.
/// It follows whichever heat the operator is on, so it tracks the card deck the
/// operator drives and never has to be pointed any other way.
public sealed class InfieldDisplayViewModel : ObservableObject, IDisposable
{
    /// The display's modes, named on its buttons. Anything else reads as "auto".
    public static readonly string[] Modes = { "auto", "athlete", "result", "standings", "text", "clock", "blank" };

    private static readonly TimeSpan ResultShown = TimeSpan.FromSeconds(6);
    private static readonly TimeSpan StandingsPage = TimeSpan.FromSeconds(5);

    // The club's short name, which fits on the display.
    internal static string ShortClub(string club) => ClubNames.Short(club);

    /// <summary>
    /// Captured at construction, so the object must be built on the UI thread. When it is null,
    /// Post runs Refresh directly on the timer's thread-pool thread.
    /// </summary>
    private readonly SynchronizationContext? _ui = SynchronizationContext.Current;
    private readonly Func<HeatViewModelBase?> _heat;
    private readonly TimingSettings _settings;
    private readonly System.Threading.Timer _timer;
    private bool _isOpen;
    private string _mode = "auto";

    // What was last said, so a result reads as a result and not as whoever turns up next.
    private Guid? _heatSeen;
    private Dictionary<Guid, string> _marksSeen = new();
    (string Bib, string Name, string Club, string Mark, string Place)? _lastResult;
    DateTime _lastResultAt = DateTime.MinValue;

    private string _layout = "blank";
    private string _title = string.Empty;
    private string _bib = string.Empty;
    private string _name = string.Empty;
    private string _club = string.Empty;
    private string _attempt = string.Empty;
    private string _big = string.Empty;
    private string _bigState = string.Empty;
    private string _place = string.Empty;
    private string _best = string.Empty;
    private string _line1 = string.Empty;
    private string _line2 = string.Empty;

    // Four lines on a second monitor from four metres, and the heat is the whole
    // field. So the field is read four at a time and turned. The page only
    // advances when more than one page exists, so a field of four is still a
    // still picture.
    const int LinesPerPage = 4;
    DateTime _pageAt = DateTime.UtcNow;
    int _page;


    /// One row of whichever heat is current, in the form both heat kinds can
    /// give it.
    private sealed record Row(Guid Id, string Bib, string Name, string Club, string Best, string Place, string Marks, int Attempts);

    /// What the window reads from the current heat: the event, whose turn it is,
    /// the attempt and bar, the rows and the attempt clock.
    private sealed record Frame(string Event, Row? Up, string AttemptText, string? Bar, IReadOnlyList<Row> Rows, AttemptClockViewModel? Clock);

    public ObservableCollection<string> Screens { get; } = new();
    /// One to three, because the window spans the displays it is given.
    public int[] SideChoices { get; } = { 1, 2, 3 };

    public InfieldDisplayViewModel(Func<HeatViewModelBase?> heat, TimingSettings settings)
    {
        _heat = heat;
        _settings = settings;

        // A button with no parameter selects auto.
        SetModeCommand = new DelegateCommand<string>(m => Mode = m ?? "auto");
        OpenCommand = new DelegateCommand<object>(_ =>
        {
            // Saved before the window opens, so the screen and area persist even if opening fails.
            Save();
            OpenRequested?.Invoke(this, EventArgs.Empty);
        });
        CloseCommand = new DelegateCommand<object>(_ => CloseRequested?.Invoke(this, EventArgs.Empty));

        // The heat is re-read four times a second on the UI thread, so the clock
        // on the display keeps running with the one on the desk.
        _timer = new System.Threading.Timer(_ => Post(() => Refresh()), null, TimeSpan.FromMilliseconds(250), TimeSpan.FromMilliseconds(250));
    }

    public event EventHandler? OpenRequested;
    public event EventHandler? CloseRequested;

    public DelegateCommand<string> SetModeCommand { get; }
    public DelegateCommand<object> OpenCommand { get; }
    public DelegateCommand<object> CloseCommand { get; }

    public string Screen { get => _settings.InfieldScreen; set { _settings.InfieldScreen = value ?? string.Empty; OnPropertyChanged(); } }

    // "x,y,Width,Height" in the Windows virtual screen's coordinates. Empty means
    // "open maximised on the chosen screen".
    public string Area { get => _settings.InfieldArea; set { _settings.InfieldArea = value ?? string.Empty; OnPropertyChanged(); } }

    /// <summary>
    /// A stored value outside 1–3 reads as 1.
    /// </summary>
    public int Sides { get => _settings.InfieldSides is >= 1 and <= 3 ? _settings.InfieldSides : 1; set { _settings.InfieldSides = Math.Clamp(value, 1, 3); OnPropertyChanged(); } }

    /// Written to disk when the window is opened, so the chosen screen and area
    /// are kept for the next run.
    public void Save() => _settings.Save();

    /// The pixels the operator typed, or null when the line is empty or unreadable —
    /// and null is the opening's instruction to maximise on the screen it was given.
    public (int X, int Y, int Width, int Height)? AreaPixels()
    {
        // The separators let "0,0,1920,1080", "0;0;1920x1080" and "0 0 1920×1080" all read the
        // same. X and Y may be negative for screens left of or above the primary one, but width
        // and height must be above zero.
        var parts = (Area ?? string.Empty).Split(new[] { ',', ';', 'x', '×', ' ' }, StringSplitOptions.RemoveEmptyEntries);
        return parts.Length == 4 && parts.All(p => int.TryParse(p, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
            && int.Parse(parts[2], CultureInfo.InvariantCulture) > 0 && int.Parse(parts[3], CultureInfo.InvariantCulture) > 0
            ? (int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture),
               int.Parse(parts[2], CultureInfo.InvariantCulture), int.Parse(parts[3], CultureInfo.InvariantCulture))
            : null;
    }

    public bool IsOpen { get => _isOpen; set => Set(ref _isOpen, value); }

    /// What the window is showing. Changing it re-reads the heat at once rather
    /// than waiting for the next tick.
    public string Mode
    {
        get => _mode;
        // An unknown mode is stored as "auto". The heat is re-read only when the stored value
        // actually changes.
        set { if (Set(ref _mode, Modes.Contains(value) ? value : "auto")) { OnPropertyChanged(nameof(ModeText)); Refresh(); } }
    }

    /// The button's name, which is the word the timekeeper says — "sportlane",
    /// "tulemus", "seis" — not the English word underneath it. The modes stay
    /// named by what they are, but what is shown is shown in Estonian.
    public string ModeText => Mode switch
    {
        "auto" => "automaatne",
        "athlete" => "sportlane",
        "result" => "tulemus",
        "standings" => "seis",
        "text" => "oma tekst",
        "clock" => "kell",
        "blank" => "tühi",
        _ => "automaatne"
    };

    /// The operator's own two lines for the text mode.
    public string Line1 { get => _line1; set { if (Set(ref _line1, value ?? string.Empty)) Refresh(); } }
    public string Line2 { get => _line2; set { if (Set(ref _line2, value ?? string.Empty)) Refresh(); } }

    public string Layout { get => _layout; private set => Set(ref _layout, value); }
    public string Title { get => _title; private set => Set(ref _title, value); }
    public string Bib { get => _bib; private set => Set(ref _bib, value); }
    public string Name { get => _name; private set => Set(ref _name, value); }
    public string Club { get => _club; private set => Set(ref _club, value); }
    public string Attempt { get => _attempt; private set => Set(ref _attempt, value); }
    public string Big { get => _big; private set => Set(ref _big, value); }
    public string BigState { get => _bigState; private set => Set(ref _bigState, value); }
    public string Place { get => _place; private set => Set(ref _place, value); }
    public string Best { get => _best; private set => Set(ref _best, value); }

    public ObservableCollection<InfieldLine> Lines { get; } = new();
    public string PageText { get; private set; } = string.Empty;

    /// What one heat row is in the terms the window uses, whichever kind it
    /// came from — so the rest of this object only ever sees one shape.
    private static Frame? Read(HeatViewModelBase? heat)
    {
        switch (heat)
        {
            case FieldHeatViewModel field:
                {
                    var rows = field.Rows.Select(r => new Row(r.HeatAthleteId, r.BibText, r.Name, ShortClub(r.ClubText),
                        r.BestText, r.RankText, string.Join("|", r.Cells), r.AttemptCount)).ToList();
                    // Nobody is up unless the heat accepts results. The attempt shown is the next
                    // one, so two attempts taken gives "Attempt 3".
                    var up = field.CanEnterResults && field.Selected is { } s
                        ? rows.FirstOrDefault(r => r.Id == s.HeatAthleteId) : null;
                    return new Frame(field.EventName, up,
                        up is { } u ? Loc.F("Attempt {0}", u.Attempts + 1) : string.Empty, null, rows, field.Clock);
                }
            case VerticalHeatViewModel vertical:
                {
                    // The bar now being jumped, so each row's attempts are counted
                    // at this height.
                    var bar = vertical.BarHeightCentimetres is int cm ? Measure.Format(cm) : null;
                    var rows = vertical.Rows.Select(r => new Row(r.HeatAthleteId, r.BibText, r.Name, ShortClub(r.ClubText),
                        r.BestText, r.RankText, r.HistoryText, AttemptsAt(r.HistoryText, bar))).ToList();
                    var up = vertical.CanEnterResults && vertical.Selected is { } s
                        ? rows.FirstOrDefault(r => r.Id == s.HeatAthleteId) : null;
                    return new Frame(vertical.EventName, up, up is { } u ? Loc.F("Attempt {0}", u.Attempts + 1) : string.Empty,
                        bar, rows, vertical.Clock);
                }
        }
        // Any other heat kind gives only its event name with no rows, which auto shows as blank.
        return heat is null
            ? null
            : new Frame(heat.EventName, null, string.Empty, null, Array.Empty<Row>(), null);
    }

    // How many attempts the history lists at the bar, or none where there is no
    // bar or the history does not list it.
    private static int AttemptsAt(string history, string? bar)
    {
        if (bar is null) return 0;
        // The history is height groups split by double spaces, each being the bar text, a space,
        // then its attempts. The comparison is ordinal, so the bar must be formatted exactly as
        // the history writes it. For example, a group "<bar> XXO" counts 3; any character other
        // than '-', 'O' or 'X' is not counted.
        foreach (var part in history.Split("  ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var space = part.IndexOf(' ');
            if (space > 0 && part[..space] == bar)
                return part[(space + 1)..].Count(c => c is '-' or 'O' or 'X');
        }
        return 0;
    }

    /// <summary>
    /// For a non-vertical heat this is the last non-empty cell. For a vertical heat it is the last
    /// height group cut to its height and final attempt, so "&lt;bar&gt; XO" gives "&lt;bar&gt; O".
    /// A group with no space, or nothing after it, comes back whole.
    /// </summary>
    private static string Newest(string marks, bool vertical)
    {
        if (!vertical)
            return marks.Split('|').LastOrDefault(m => m.Length > 0) ?? string.Empty;
        var last = marks.Split("  ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).LastOrDefault() ?? string.Empty;
        var space = last.IndexOf(' ');
        return space > 0 && last.Length > space + 1 ? $"{last[..space]} {last[^1]}" : last;
    }

    /// What the screen shows now, given the heat beside it and what was last said.
    public void Refresh()
    {
        var heat = _heat();
        var card = Read(heat);
        var vertical = heat is VerticalHeatViewModel;

        // A row whose marks change names the athlete who just jumped. A different
        // heat forgets the last result.
        if (card is not null)
        {
            // ToDictionary throws on a repeated HeatAthleteId, so row ids must be unique within a
            // heat.
            var marks = card.Rows.ToDictionary(r => r.Id, r => r.Marks);
            // The first sight of a heat only records its marks. A change is taken as a result from
            // the next tick on, and only for rows that were already in the snapshot.
            if (_heatSeen == heat?.HeatId)
            {
                // If several rows change within one tick, the last in row order becomes the
                // result.
                foreach (var r in card.Rows)
                    if (_marksSeen.TryGetValue(r.Id, out var before) && before != r.Marks
                        && Newest(r.Marks, vertical) is { Length: > 0 } last)
                    {
                        _lastResult = (r.Bib, r.Name, r.Club, last, r.Place);
                        _lastResultAt = DateTime.UtcNow;
                    }
            }
            else
            {
                _lastResult = null;
            }
            (_heatSeen, _marksSeen) = (heat?.HeatId, marks);
        }

        var clock = card?.Clock;
        // The clock is shown only while it runs. A stopped clock leaves the athlete view without a
        // big figure and shows "0:00" in clock mode.
        var running = clock is { IsRunning: true } ? clock : null;

        // AUTO is the operator's "I am doing nothing at all, show what is
        // happening": the mark for a short while when one has just gone in,
        // whose go it is, and the leader board otherwise.
        var resultStillShown = _lastResult.HasValue && DateTime.UtcNow - _lastResultAt < ResultShown;
        var layout = Mode switch
        {
            "auto" => card is null ? "blank" : resultStillShown ? "result" : card.Up is not null ? "athlete" : card.Rows.Count > 0 ? "standings" : "blank",
            "athlete" => card?.Up is not null ? "athlete" : "blank",
            "result" => _lastResult.HasValue ? "result" : "blank",
            "standings" => card is { Rows.Count: > 0 } ? "standings" : "blank",
            "clock" => "clock",
            "text" => "text",
            _ => "blank"
        };

        // Empty parts are dropped, so a field heat, which has no bar, reads as just the event and
        // the attempt.
        Title = card is null || layout is "text" or "clock" or "blank"
            ? string.Empty
            : string.Join("  ·  ", new[] { card.Event, card.Bar, layout == "athlete" ? card.AttemptText : null }
                .Where(s => !string.IsNullOrEmpty(s)));

        // Text and blank set none of these fields, so they keep their last values. Layout decides
        // what is visible.
        switch (layout)
        {
            case "athlete":
                // The athlete layout is chosen only when card.Up is set.
                var up = card!.Up!;
                (Bib, Name, Club, Place, Best, Attempt) = (up.Bib, up.Name, up.Club, up.Place, up.Best, card.AttemptText);
                if (running is null) (Big, BigState) = (string.Empty, string.Empty);
                else (Big, BigState) = (running.Text, string.IsNullOrEmpty(running.State) ? "clock" : running.State);
                break;

            case "result":
                // The result layout is chosen only when _lastResult has a value.
                var (rbib, rname, rclub, rmark, rplace) = _lastResult!.Value;
                (Bib, Name, Club, Place, Best, Attempt) = (rbib, rname, rclub, rplace, string.Empty, string.Empty);
                // "X" is a field-event foul; the vertical form ends in " X". A pass, "-" (vertical:
                // ending in " -"), gets no state at all.
                var foul = rmark == "X" || rmark.EndsWith(" X", StringComparison.Ordinal);
                (Big, BigState) = (rmark, rmark == "-" || rmark.EndsWith(" -", StringComparison.Ordinal) ? string.Empty : foul ? "foul" : "valid");
                break;

            case "standings":
                ShowStandings(card!.Rows);
                break;

            case "clock":
                (Big, BigState) = running is null
                    ? ("0:00", "clock")
                    : (running.Text, string.IsNullOrEmpty(running.State) ? "clock" : running.State);
                break;
        }

        Layout = layout;
    }

    private void ShowStandings(IReadOnlyList<Row> rows)
    {
        // Placed athletes with a mark, in place order; the whole field when
        // nobody has one yet.
        var order = rows.Where(r => r.Place.Length > 0 && r.Best.Length > 0)
            .OrderBy(r => int.TryParse(r.Place, out var p) ? p : int.MaxValue).ToList();
        if (order.Count == 0) order = rows.ToList();

        // Rounds up, so 9 rows at four a line give 3 pages; an empty field still counts as one
        // page.
        var pages = Math.Max(1, (order.Count + LinesPerPage - 1) / LinesPerPage);
        // The page turns every few seconds and wraps back when the field has
        // fewer pages than before.
        if (DateTime.UtcNow - _pageAt > StandingsPage) (_page, _pageAt) = ((_page + 1) % pages, DateTime.UtcNow);
        // This keeps the page in range when the field has shrunk since the last tick.
        _page %= pages;

        var lines = order.Skip(_page * LinesPerPage).Take(LinesPerPage).Select(r => new InfieldLine(r.Place, r.Bib, r.Name, r.Best)).ToList();
        // The list is rebuilt only when the page differs, by InfieldLine equality. That way an
        // unchanged page raises no collection events every quarter second.
        if (!lines.SequenceEqual(Lines))
        {
            Lines.Clear();
            foreach (var l in lines) Lines.Add(l);
        }
        PageText = pages > 1 ? $"{_page + 1}/{pages}" : string.Empty;
        // PageText has no backing Set, so the change is raised by hand.
        OnPropertyChanged(nameof(PageText));
    }

    private void Post(Action action)
    {
        if (_ui is null) action();
        else _ui.Post(_ => action(), null);
    }

    /// <summary>
    /// A tick already posted to the UI thread may still run Refresh after this.
    /// </summary>
    public void Dispose() => _timer.Dispose();
}
