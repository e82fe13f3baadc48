using System.Collections.ObjectModel;
using System.Globalization;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Desktop.Core.Offline;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// Result entry for a vertical jump flight: one shared bar whose height
/// is set, raised or lowered; each athlete's attempt at the bar is
/// cleared, failed or passed. When athletes are tied for first place a
/// jump-off can be started, and its state is shown here.
/// </summary>
public sealed class VerticalHeatViewModel : HeatViewModelBase
{
    public VerticalHeatViewModel(
        IEvnoVikApi api,
        Guid heatId,
        string title,
        Action<string> setStatusMessage,
        UserSession? session)
        : base(api, heatId, title, setStatusMessage, session)
    {
        StartJumpOffCommand = Command(
            StartJumpOffAsync,
            () => CanEnterResults && JumpOffAvailable);

        EntryClearedCommand = Command(
            () => EnterAsync(VerticalAttemptOutcome.Cleared),
            CanEnterAtBar);
        EntryFailedCommand = Command(
            () => EnterAsync(VerticalAttemptOutcome.Failed),
            CanEnterAtBar);
        EntryPassedCommand = Command(
            () => EnterAsync(VerticalAttemptOutcome.Passed),
            CanEnterAtBar);
        EntryTypedCommand = Command(
            EnterTypedAsync,
            CanEnterAtBar);
        // Moving the bar is blocked once a jump-off exists, settled or not. Setting it is blocked
        // too, even though setting does not require CanEnterResults.
        RaiseBarCommand = Command(
            () => MoveBarAsync(1),
            () => CanEnterResults && !JumpOffStarted);
        LowerBarCommand = Command(
            () => MoveBarAsync(-1),
            () => CanEnterResults && !JumpOffStarted);
        SetBarCommand = Command(
            SetBarAsync,
            () => Status != HeatStatus.Closed && !JumpOffStarted);
        SaveHeightsCommand = Command(
            SaveHeightsAsync,
            () => Status != HeatStatus.Closed);

        Clock = new AttemptClockViewModel(
            api,
            heatId,
            () => CanEnterResults,
            ReportError);
    }

    public AttemptClockViewModel Clock { get; }

    public ObservableCollection<VerticalRowViewModel> Rows { get; } = [];

    private VerticalRowViewModel? _selected;

    /// <summary>Whose attempt to take; it moves on to the next athlete after an entered result.</summary>
    public VerticalRowViewModel? Selected
    {
        get => _selected;
        set
        {
            // Only on a real change, so setting the same athlete again keeps a typed mark.
            if (Set(ref _selected, value))
            {
                // Start the mark empty, also when the result is
                // entered with the buttons.
                EntryText = string.Empty;
                EntryClearedCommand?.RaiseCanExecuteChanged();
                EntryFailedCommand?.RaiseCanExecuteChanged();
                EntryPassedCommand?.RaiseCanExecuteChanged();
                EntryTypedCommand?.RaiseCanExecuteChanged();
            }
        }
    }

    private string _entryText = string.Empty;

    /// <summary>
    /// The result of the selected athlete: type o (cleared), x (failed)
    /// or - (passed).
    /// </summary>
    public string EntryText
    {
        get => _entryText;
        set => Set(ref _entryText, value);
    }

    private string _nextUpText = string.Empty;

    /// <summary>Whose turn it is next on the current bar height.</summary>
    public string NextUpText
    {
        get => _nextUpText;
        private set => Set(ref _nextUpText, value);
    }

    public AsyncCommand EntryClearedCommand { get; private set; } = null!;
    public AsyncCommand EntryFailedCommand { get; private set; } = null!;
    public AsyncCommand EntryPassedCommand { get; private set; } = null!;
    public AsyncCommand EntryTypedCommand { get; private set; } = null!;

    /// <summary>
    /// What the entry mode expects now: on which status, at which bar.
    /// </summary>
    public string EntryHint
    {
        get
        {
            // Checked in this order. A missing bar is only reported for a flight in progress, and
            // a missing selection only once the bar is readable.
            if (Status == HeatStatus.Ready)
            {
                return Loc.T("Start the flight (the button here or below), then the results can be entered.");
            }

            if (Status == HeatStatus.Closed)
            {
                return Loc.T("The flight is closed. To correct a result, open it for corrections.");
            }

            if (Status != HeatStatus.InProgress)
            {
                return Loc.T("The flight has no athletes.");
            }

            if (BarHeightCentimetres is null)
            {
                return Loc.T("Set the bar height first (above, Enter).");
            }

            if (Selected is null)
            {
                if (LowestStartAbove() is int start)
                {
                    return Loc.F(
                        "Nobody jumps at this height: the lowest starting height is {0}. Raise the bar.",
                        Measure.Format(start));
                }

                return Loc.T("Nobody is up at this height: raise the bar.");
            }

            return string.Empty;
        }
    }

    // The lowest starting height of the active athletes when nobody has
    // jumped yet and every one of them has a starting height, provided it
    // is above the current bar. Otherwise null.
    private int? LowestStartAbove()
    {
        // Null unless every active athlete is still without attempts and has a starting height. It
        // is also null when the lowest of those heights is not above the bar.
        var info = _shown;
        if (info is null || BarHeightCentimetres is not int bar)
        {
            return null;
        }

        var candidates = info.Athletes
            .Where(a => a.ParticipationStatus == ParticipationStatus.Active && !a.IsEliminated)
            .ToList();
        if (candidates.Count == 0 ||
            candidates.Any(a => a.Attempts.Count > 0 || a.InitialHeightCentimetres is null))
        {
            return null;
        }

        var start = candidates.Min(a => a.InitialHeightCentimetres!.Value);
        return start > bar ? start : null;
    }

    public override void FocusFirst()
    {
        // Result entry is its own command center: the cursor goes to the
        // selected athlete's mark.
        if (Selected is not null && CanEnterResults)
        {
            RequestFocus(this);
        }
    }

    private Task EnterAsync(VerticalAttemptOutcome outcome)
    {
        var row = Selected;
        if (row is null)
        {
            return Task.CompletedTask;
        }

        // Cleared before the submit, so a failed call does not leave the mark for a second submit.
        EntryText = string.Empty;
        return SubmitAttemptAsync(row.HeatAthleteId, outcome);
    }

    /// <summary>
    /// Case and surrounding spaces are ignored. The digit 0 counts as cleared like the letter o,
    /// and an en dash counts as passed like a hyphen. Any other text does nothing and stays in the
    /// box.
    /// </summary>
    private Task EnterTypedAsync()
    {
        return EntryText.Trim().ToLowerInvariant() switch
        {
            "o" or "0" => EnterAsync(VerticalAttemptOutcome.Cleared),
            "x" => EnterAsync(VerticalAttemptOutcome.Failed),
            "-" or "–" or "skip" => EnterAsync(VerticalAttemptOutcome.Passed),
            _ => Task.CompletedTask,
        };
    }

    /// <summary>
    /// Picks whose turn it is at the current bar, or null when the bar is not set or nobody is due.
    /// An athlete is due when participating, not eliminated, starting at or below the bar, and
    /// holding fewer than three attempts at this height, all of them failed. A cleared or passed
    /// attempt at this height takes the athlete out. An athlete with no start height counts as
    /// starting at 0, so is always due.
    /// </summary>
    private static Guid? NextUp(VerticalHeatInfo info)
    {
        if (info.BarHeightCentimetres is not int bar)
        {
            return null;
        }

        // Start height falls back from StartHeightCentimetres to InitialHeightCentimetres to 0.
        var entered = info.Athletes
            .Where(a => a.ParticipationStatus == ParticipationStatus.Active && !a.IsEliminated)
            .Where(a => (a.StartHeightCentimetres ?? a.InitialHeightCentimetres ?? 0) <= bar)
            .Select(a => new
            {
                Athlete = a,
                AtBar = a.Attempts.Where(x => x.HeightCentimetres == bar).ToList(),
            })
            .Where(x => x.AtBar.All(t => t.Outcome == VerticalAttemptOutcome.Failed) &&
                x.AtBar.Count < 3)
            .ToList();

        // Fewest attempts at this height go first, so everybody takes attempt n before anyone
        // takes attempt n+1. For example, A with one failure and B with none gives B. Ties go by
        // starting position.
        return entered
            .OrderBy(x => x.AtBar.Count)
            .ThenBy(x => x.Athlete.StartingPosition)
            .Select(x => (Guid?)x.Athlete.HeatAthleteId)
            .FirstOrDefault();
    }

    private string _barStepText = "5";

    /// <summary>What one click moves the bar by, in centimetres.</summary>
    public string BarStepText
    {
        get => _barStepText;
        set => Set(ref _barStepText, value);
    }

    public AsyncCommand RaiseBarCommand { get; }
    public AsyncCommand LowerBarCommand { get; }
    public AsyncCommand SetBarCommand { get; }
    public AsyncCommand SaveHeightsCommand { get; }

    private string _heightsText = string.Empty;

    /// <summary>
    /// The bar heights of the schedule, separated by spaces or
    /// semicolons, saved in one go with SaveHeightsCommand. Empty: no
    /// schedule.
    /// </summary>
    public string HeightsText
    {
        get => _heightsText;
        set => Set(ref _heightsText, value);
    }

    private async Task SetBarAsync()
    {
        var typed = BarHeightCentimetres;
        if (typed is null)
        {
            throw new InvalidOperationException(Loc.F("Enter the bar height first, for example {0}.", MarkExample));
        }

        try
        {
            await Run(SetBarOnServerAsync);
        }
        catch (Exception ex) when (OfflineQueue.IsTransient(ex))
        {
            SetBarLocally(typed.Value);
        }
    }

    /// <summary>
    /// Applies the shown snapshot with only the bar replaced. Clearing _enteredBy makes Apply treat
    /// the change as arrived, so the selection jumps to the first athlete due at the new height.
    /// </summary>
    private void SetBarLocally(int bar)
    {
        var info = _shown;
        if (info is null)
        {
            return;
        }

        // Move on to the new height's first athlete.
        _moveToNextUp = true;
        _enteredBy = null;
        Apply(info with { BarHeightCentimetres = bar });
        Say(Loc.T("Offline - the bar is set on this computer; the other screens get it when the connection is back."));
    }

    private Task SetBarOnServerAsync()
        => Api.SetBarAsync(HeatId, BarHeightCentimetres);

    private async Task SaveHeightsAsync()
    {
        var heights = new List<int>();
        // Empty text sends an empty list. Any unreadable token throws before anything is sent.
        foreach (var token in (HeightsText ?? string.Empty).Split(
                     [' ', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            heights.Add(Measure.TryParseCentimetres(token, 50)
                        ?? throw new InvalidOperationException(Loc.F(
                            "Enter the bar height first, for example {0}.", MarkExample)));
        }

        // Emptied so the next snapshot always rewrites HeightsText in formatted form, even when
        // the schedule is unchanged.
        _serverHeights = [];
        await Run(() => Api.SetBarScheduleAsync(HeatId, heights));
    }

    /// <summary>
    /// The step must be a positive whole number with no sign or separators (NumberStyles.None). It
    /// is checked even when a saved schedule decides the new height.
    /// </summary>
    private async Task MoveBarAsync(int direction)
    {
        if (!int.TryParse(BarStepText?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var step) || step <= 0)
        {
            throw new InvalidOperationException(Loc.T("The step is a whole number of centimetres, for example 5."));
        }

        // What the screen shows is the base: a raise that arrives just
        // before the answer still counts from the shown bar.
        var typed = BarHeightCentimetres;
        try
        {
            // Forgetting the last server bar makes the next snapshot write its bar into the text
            // even when it equals the old one, so the server's result replaces whatever was typed.
            _serverBar = null;
            await Run(() => Api.MoveBarAsync(HeatId, direction, step, typed));
        }
        catch (Exception ex) when (OfflineQueue.IsTransient(ex))
        {
            // Offline: the new height from what is on the screen - along
            // the saved schedule when there is one.
            var from = typed ?? Rows.Select(r => r.BestCentimetres ?? 0).DefaultIfEmpty(0).Max();
            // With a schedule, a raise goes to the first listed height above the base, or base +
            // step when none is above. A lower goes to the highest listed height below, or 0. For
            // example, with schedule 175 180 190 and base 180, a raise gives 190 and a lower gives
            // 175. Without a schedule, base 180 and step 5 give 185 or 175.
            var bar = _serverHeights.Count > 0
                ? direction > 0
                    ? _serverHeights.Where(x => x > from).DefaultIfEmpty(from + step).First()
                    : _serverHeights.Where(x => x < from).DefaultIfEmpty(0).Max()
                : from + direction * step;
            // Reached by lowering past the last scheduled height, or by stepping down to zero (for
            // example 5 − 5).
            if (bar <= 0)
            {
                throw new InvalidOperationException(Loc.T("The bar cannot go lower."));
            }

            BarHeightText = Measure.Format(bar);
            SetBarLocally(bar);
        }
    }

    private string _barHeightText = string.Empty;
    private IReadOnlyList<int> _serverHeights = [];
    private int? _serverBar;
    private bool _jumpOffAvailable;
    private bool _jumpOffStarted;
    private string _jumpOffStartText = string.Empty;
    private string _jumpOffStepText = "2";
    private string _jumpOffText = string.Empty;

    /// <summary>The typed bar height; empty while the bar is not set.</summary>
    public string BarHeightText
    {
        get => _barHeightText;
        set
        {
            if (Set(ref _barHeightText, value))
            {
                // BarHeightCentimetres is derived from this text, so listeners and command states
                // are refreshed with it.
                OnPropertyChanged(nameof(BarHeightCentimetres));
                RefreshCommands();
            }
        }
    }

    /// <summary>An attempt can be entered: results are open, an athlete is selected and the bar is set.</summary>
    private bool CanEnterAtBar() => CanEnterResults && Selected is not null && BarHeightCentimetres is not null;

    /// <summary>BarHeightText parsed into centimetres; null when it cannot be read.</summary>
    public int? BarHeightCentimetres
        => Measure.TryParseCentimetres(BarHeightText, 50);

    /// <summary>
    /// True when the athletes are tied for first place with a jump-off
    /// left to settle.
    /// </summary>
    public bool JumpOffAvailable
    {
        get => _jumpOffAvailable;
        private set
        {
            if (Set(ref _jumpOffAvailable, value))
            {
                StartJumpOffCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>True while a jump-off is live or has been settled.</summary>
    public bool JumpOffStarted
    {
        get => _jumpOffStarted;
        private set => Set(ref _jumpOffStarted, value);
    }

    /// <summary>Where the jump-off starts.</summary>
    public string JumpOffStartText
    {
        get => _jumpOffStartText;
        set => Set(ref _jumpOffStartText, value);
    }

    /// <summary>How much the jump-off bar is raised each round; 2 cm by default.</summary>
    public string JumpOffStepText
    {
        get => _jumpOffStepText;
        set => Set(ref _jumpOffStepText, value);
    }

    /// <summary>The jump-off state line: the round and who is waiting, or the winner.</summary>
    public string JumpOffText
    {
        get => _jumpOffText;
        private set => Set(ref _jumpOffText, value);
    }

    public AsyncCommand StartJumpOffCommand { get; }

    public override void RefreshLanguage()
    {
        base.RefreshLanguage();
        foreach (var row in Rows)
        {
            row.RefreshTexts();
        }
    }

    public override async Task LoadAsync(CancellationToken ct = default)
    {
        await LoadSnapshotAsync(() => Api.GetVerticalHeatAsync(HeatId, ct), Apply);
        // The clock is refreshed after the snapshot is applied.
        await Clock.RefreshAsync(ct);
    }

    public Task SetInitialHeightAsync(Guid heatAthleteId, int? heightCentimetres)
        => Run(() => Api.SetInitialHeightAsync(HeatId, heatAthleteId, heightCentimetres));

    /// <summary>
    /// Base for Cleared / Failed / Passed: the current bar height is
    /// submitted with the outcome.
    /// </summary>
    public Task SubmitAttemptAsync(Guid heatAthleteId, VerticalAttemptOutcome outcome)
    {
        // The height is read once, before the call, so an edit of the bar text while the request
        // runs does not change what is submitted.
        var typed = BarHeightCentimetres;
        if (typed is null)
        {
            throw new InvalidOperationException(
                Loc.F("Enter the bar height first, for example {0}.", MarkExample));
        }

        var height = typed.Value;

        // Focus follows the event: after someone's result the view moves
        // to the next athlete on the same height.
        _moveToNextUp = true;
        _enteredBy = heatAthleteId;
        // Count from the last snapshot; 0 for an athlete not yet in it.
        _enteredBefore = _attemptCounts.GetValueOrDefault(heatAthleteId);

        return Run(() => Api.SubmitVerticalAttemptAsync(HeatId, heatAthleteId, height, outcome));
    }

    /// <summary>
    /// Records the athlete's attempt at the jump-off bar.
    /// </summary>
    public Task SubmitJumpOffAttemptAsync(Guid heatAthleteId, VerticalAttemptOutcome outcome)
        => Run(() => Api.SubmitJumpOffAttemptAsync(HeatId, heatAthleteId, outcome));

    public Task SetStatusAsync(Guid heatAthleteId, ParticipationStatus status, string? reason = null)
        => Run(() => Api.SetVerticalParticipationStatusAsync(HeatId, heatAthleteId, status, reason));

    public Task SetOutOfCompetitionAsync(Guid heatAthleteId, bool outOfCompetition)
        => Run(() => Api.SetVerticalOutOfCompetitionAsync(HeatId, heatAthleteId, outOfCompetition));

    public Task RemoveLastAttemptAsync(Guid heatAthleteId)
        => Run(() => Api.RemoveLastVerticalAttemptAsync(HeatId, heatAthleteId));

    public void Apply(VerticalHeatInfo info)
    {
        _shown = info;

        ApplyRows(info);

        // Has the result entered here arrived (or was nothing entered here)?
        _attemptCounts = info.Athletes.ToDictionary(a => a.HeatAthleteId, a => a.Attempts.Count);
        // True when nothing was entered here, or when the entering athlete's attempt count has
        // grown past the count from before the submit. A snapshot that arrives before the result
        // is recorded therefore does not move the selection.
        var changed = _enteredBy is not { } entered ||
            _attemptCounts.GetValueOrDefault(entered) > _enteredBefore;

        // Who is next at the current bar height.
        var nextUp = NextUp(info);
        var active = nextUp is { } id ? Rows.FirstOrDefault(x => x.HeatAthleteId == id) : null;
        // The double space is collapsed when the bib or the name is empty.
        NextUpText = active is null ? string.Empty : Loc.F("Next up: {0} {1}", active.Bib, active.Name)
            .Replace("  ", " ");
        OnPropertyChanged(nameof(EntryHint));
        if (_moveToNextUp && changed && info.Status == HeatStatus.InProgress && active is not null)
        {
            // Focus follows the event: straight after one result is
            // entered, the next one goes to the next athlete on the
            // height.
            _moveToNextUp = false;
            _enteredBy = null;
            Selected = active;
            RequestFocus(this);
        }
        else if (info.Status == HeatStatus.InProgress && active is null && changed)
        {
            // Nobody is left at this height: clear the selection, unless
            // it was already left alone at this same bar height.
            if (_moveToNextUp || info.BarHeightCentimetres != _barAtLastLook)
            {
                _moveToNextUp = true;
                _enteredBy = null;
                Selected = null;
            }
        }

        // Updated only after the checks above, which compare against the previous snapshot's bar.
        _barAtLastLook = info.BarHeightCentimetres;
        OnPropertyChanged(nameof(EntryHint));
    }

    // Bar height at the previous load.
    private int? _barAtLastLook;

    // Whether the selection may move on to the next athlete, and whose
    // entered result it waits for.
    private bool _moveToNextUp = true;
    private Guid? _enteredBy;
    private int _enteredBefore;
    private Dictionary<Guid, int> _attemptCounts = [];

    // The snapshot shown on the screen: the base for relative bar
    // commands while offline.
    private VerticalHeatInfo? _shown;

    private void ApplyRows(VerticalHeatInfo info)
    {
        foreach (var athlete in info.Athletes)
        {
            // Rows are matched by HeatAthleteId and only ever added here, so an existing row keeps
            // its identity across snapshots.
            var row = Rows.FirstOrDefault(x => x.HeatAthleteId == athlete.HeatAthleteId);
            if (row is null)
            {
                row = new VerticalRowViewModel(this, athlete);
                Rows.Add(row);
            }

            row.Apply(athlete, info.JumpOff, info.TiedForFirst);
        }

        // The server wins the bar: what another device has set is taken
        // over here. What is typed only becomes the server's at the next
        // command.
        if (info.BarHeightCentimetres != _serverBar)
        {
            _serverBar = info.BarHeightCentimetres;
            if (info.BarHeightCentimetres is int bar)
            {
                BarHeightText = Measure.Format(bar);
            }
        }

        // A fixed step from the server overrides the typed step on every snapshot.
        if (info.CombinedStepCentimetres is int fixedStep)
        {
            BarStepText = fixedStep.ToString(CultureInfo.InvariantCulture);
        }

        var servedHeights = info.BarSchedule ?? [];
        if (!servedHeights.SequenceEqual(_serverHeights))
        {
            _serverHeights = servedHeights;
            HeightsText = string.Join(" ", servedHeights.Select(Measure.Format));
        }

        // JumpOffAvailable must be set before DescribeJumpOff, which reads it.
        JumpOffStarted = info.JumpOff is not null;
        JumpOffAvailable = info.JumpOffAvailable;
        JumpOffText = DescribeJumpOff(info.JumpOff);
        SetHeatState(info.Status, info.ResultStatus);
    }

    public override string? DescribeAthlete(Guid heatAthleteId)
    {
        var row = Rows.FirstOrDefault(x => x.HeatAthleteId == heatAthleteId);
        return row is null ? null : $"{row.Bib} {row.Name}".Trim();
    }

    protected override Task CloseOnServerAsync()
        => Api.CloseVerticalHeatAsync(HeatId);

    protected override void RefreshCommands()
    {
        base.RefreshCommands();
        StartJumpOffCommand.RaiseCanExecuteChanged();
        EntryClearedCommand?.RaiseCanExecuteChanged();
        EntryFailedCommand?.RaiseCanExecuteChanged();
        EntryPassedCommand?.RaiseCanExecuteChanged();
        EntryTypedCommand?.RaiseCanExecuteChanged();
        RaiseBarCommand.RaiseCanExecuteChanged();
        LowerBarCommand.RaiseCanExecuteChanged();
        SetBarCommand.RaiseCanExecuteChanged();
        SaveHeightsCommand.RaiseCanExecuteChanged();
        foreach (var row in Rows)
        {
            row.RefreshCommands();
        }
    }

    private async Task StartJumpOffAsync()
    {
        var start = Measure.TryParseCentimetres(JumpOffStartText, 50);
        if (start is null)
        {
            throw new InvalidOperationException(Loc.F("Enter the jump-off starting height, for example {0}.", MarkExample));
        }

        if (!int.TryParse(JumpOffStepText?.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var step) || step <= 0)
        {
            throw new InvalidOperationException(Loc.T("Enter the bar step in whole centimetres, for example 2 or 5."));
        }

        await Run(() => Api.StartJumpOffAsync(HeatId, start.Value, step));
    }

    private string DescribeJumpOff(JumpOffInfo? jumpOff)
    {
        string NameOf(Guid id)
        {
            var row = Rows.FirstOrDefault(x => x.HeatAthleteId == id);
            // Falls back to the raw id for an athlete without a row.
            return row is null ? id.ToString() : $"{row.Bib} {row.Name}".Trim();
        }

        if (jumpOff is null)
        {
            return JumpOffAvailable
                ? Loc.T("Tied for first place: a jump-off can be started.")
                : string.Empty;
        }

        if (jumpOff.IsDecided)
        {
            return Loc.F("Jump-off decided: winner {0}.", jumpOff.WinnerHeatAthleteId is Guid w ? NameOf(w) : "-");
        }

        return Loc.F(
            "Jump-off round {0} at {1} - waiting: {2}",
            jumpOff.CurrentRound,
            Measure.Format(jumpOff.NextHeightCentimetres),
            string.Join(", ", jumpOff.Pending.Select(NameOf)));
    }
}
