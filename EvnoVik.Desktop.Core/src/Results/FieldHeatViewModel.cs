using System.Collections.ObjectModel;
using System.Globalization;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Mvvm;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// The field-event sheet: the current round's order on top, and below the list the entry line by which
/// results are entered. A regroup of the order is shown as a notice the judge confirms.
/// </summary>
public sealed class FieldHeatViewModel : HeatViewModelBase
{
    private FieldPhase _phase;
    private FieldRowViewModel _selected;
    private string _entryError;
    private bool _choosingByProgram;
    private string? _lastError;
    private Guid? _enteredBy;
    private int _enteredBefore;
    private bool? _regroupSeen;

    public FieldHeatViewModel(IEvnoVikApi api, Guid heatId, string title,
        Action<string?>? setStatusMessage = null, UserSession? session = null)
        : base(api, heatId, title, setStatusMessage, session)
    {
        EntryCommand = new AsyncCommand(() => EnterAsync("mark"),
            () => Selected is not null && CanTypeEntry, ReportError);
        EntryFoulCommand = new AsyncCommand(() => EnterAsync("foul"),
            () => Selected is not null && CanTypeEntry, ReportError);
        EntryPassCommand = new AsyncCommand(() => EnterAsync("pass"),
            () => Selected is not null && CanTypeEntry, ReportError);
        ConfirmRegroupCommand = new AsyncCommand(() =>
        {
            // Entry stays closed while a notice is shown (CanTypeEntry), so clearing it reopens
            // the entry line.
            RegroupNotice = string.Empty;
            RefreshCommands();
            RequestFocus(this);
            return Task.CompletedTask;
        });
        // A delegate, so the clock reads CanEnterResults at each check instead of a copy.
        Clock = new AttemptClockViewModel(api, heatId, () => CanEnterResults, ReportError);
    }

    /// <summary>The attempt clock panel.</summary>
    public AttemptClockViewModel Clock { get; }

    /// <summary>The athletes of the flight, one row each.</summary>
    public ObservableCollection<FieldRowViewModel> Rows { get; } = new ObservableCollection<FieldRowViewModel>();

    /// <summary>Whether the competition has reached its completed phase.</summary>
    public bool AllAttemptsDone => _phase == FieldPhase.Completed;

    /// <summary>Whether the entry line is open for input.</summary>
    public bool CanTypeEntry => CanEnterResults && !HasRegroupNotice && (!AllAttemptsDone || Session.CanManage);

    /// <summary>The athlete chosen in the entry line; what the entry fields are addressed to.</summary>
    public FieldRowViewModel? Selected
    {
        get => _selected;
        set
        {
            // Only a real change clears the entry. Choosing the same athlete again keeps what was
            // typed.
            if (Set(ref _selected, value))
            {
                EntryText = string.Empty;
                EntryWindText = string.Empty;
                EntryError = null;
                OnPropertyChanged(nameof(EntryAttemptText));
                OnPropertyChanged(nameof(EntryHint));
                // Focus follows only a judge's choice; a choice made by the program focuses on its
                // own.
                if (value is not null && !_choosingByProgram)
                    RequestFocus(this);
                EntryCommand.RaiseCanExecuteChanged();
                EntryFoulCommand.RaiseCanExecuteChanged();
                EntryPassCommand.RaiseCanExecuteChanged();
            }
        }
    }

    /// <summary>
    /// The value typed in the entry line: the mark, or X for a foul, or - for a pass. Enter saves it.
    /// </summary>
    public string EntryText
    {
        get => _entryText;
        set => Set(ref _entryText, value);
    }

    private string _entryText = string.Empty;

    /// <summary>The wind typed or measured for the entered mark.</summary>
    public string EntryWindText
    {
        get => _entryWindText;
        set => Set(ref _entryWindText, value);
    }

    private string _entryWindText = string.Empty;

    private bool _moveToNextUp = true;

    /// <summary>The error of the last entry, or null.</summary>
    public string? EntryError
    {
        get => _entryError;
        private set => Set(ref _entryError, value);
    }

    /// <summary>The tooltip of the entry line, with an example mark.</summary>
    public string EntryToolTip => Loc.F("The mark ({0}), or X for a foul, - for a pass; Enter saves",
        MarkExample);

    /// <summary>The line above the entry line: what it waits for, or why it is closed.</summary>
    public string EntryHint
    {
        get
        {
            // A manager may still edit after all attempts, so for them the completed state falls
            // through to the usual hints.
            return Status switch
            {
                HeatStatus.Ready => Loc.T("Start the flight (the button here or below), then the results can be entered."),
                HeatStatus.Closed => Loc.T("The flight is closed. To correct a result, open it for corrections."),
                HeatStatus.InProgress when AllAttemptsDone && !Session.CanManage =>
                    Loc.T("All attempts are done: check the results and close the flight."),
                HeatStatus.InProgress when Selected is null => Loc.T("Choose the athlete in the table."),
                HeatStatus.InProgress => string.Empty,
                _ => Loc.T("The flight has no athletes."),
            };
        }
    }

    public override void FocusFirst()
    {
        if (Selected is not null && CanEnterResults)
            RequestFocus(this);
    }

    /// <summary>
    /// Puts a measured distance into the chosen athlete's entry line, for confirmation. Never saved; reported as
    /// true when the measurement was accepted.
    /// </summary>
    public bool TakeMeasuredDistance(string metres)
    {
        if (Selected is null || !CanEnterResults)
            return false;
        EntryText = metres;
        return true;
    }

    public override bool TakeMeasuredWind(decimal wind)
    {
        // Wind is accepted only for a flight where wind is measured.
        if (Selected is null || !CanEnterResults || !WindMeasured)
            return false;
        // Invariant culture keeps the point as decimal separator in any UI language. A sign is
        // always written: 1.2 gives "+1.2", -0.4 gives "-0.4", 0 gives "0.0".
        EntryWindText = wind.ToString("+0.0;-0.0;0.0", CultureInfo.InvariantCulture);
        return true;
    }

    /// <summary>The attempt the entry line is waiting for, as words: "Attempt 4", or empty when there is none.</summary>
    public string EntryAttemptText
    {
        get
        {
            string? n = Selected?.AttemptNumberText;
            return n is { Length: > 0 } ? Loc.F("Attempt {0}", n) : string.Empty;
        }
    }
    public AsyncCommand EntryCommand { get; }
    public AsyncCommand EntryFoulCommand { get; }
    public AsyncCommand EntryPassCommand { get; }

    private async Task EnterAsync(string kind)
    {
        FieldRowViewModel? row = Selected;
        if (row is null)
            return;
        string typed = EntryText.Trim();
        if (kind == "mark")
        {
            // Only Enter reads the text as a kind: X in any case means a foul, and "-", "–" or
            // "skip" means a pass. The foul and pass buttons ignore the text.
            kind = typed.Equals("x", StringComparison.OrdinalIgnoreCase) ? "foul"
                : typed is "-" or "–" || typed.Equals("skip", StringComparison.OrdinalIgnoreCase) ? "pass"
                : "mark";
        }
        // Wind belongs only to a mark; a foul or pass clears the row's wind.
        row.WindText = kind == "mark" ? EntryWindText : string.Empty;

        _lastError = null;
        try
        {
            if (kind == "mark")
            {
                // The text goes to the row as typed; the row parses it and reports problems
                // through row.Error.
                row.DistanceText = typed;
                await row.SubmitCommand.ExecuteAsync();
            }
            else
            {
                await (kind == "foul" ? row.FoulCommand : row.PassCommand).ExecuteAsync();
            }
        }
        catch (Exception ex)
        {
            _lastError = ErrorText.For(ex);
        }

        // The row's own error wins over the exception text.
        EntryError = row.Error ?? _lastError;
        // When the row rejects the entry or the save fails, the text stays so the judge can correct
        // it or try again.
        if (EntryError is null)
        {
            EntryText = string.Empty;
            EntryWindText = string.Empty;
        }
    }

    private string _planText = string.Empty;
    public string PlanText
    {
        get => _planText;
        private set => Set(ref _planText, value);
    }

    private string _nextUpText = string.Empty;
    public string NextUpText
    {
        get => _nextUpText;
        private set => Set(ref _nextUpText, value);
    }

    public override void RefreshLanguage()
    {
        base.RefreshLanguage();
        foreach (FieldRowViewModel athlete in Rows)
            athlete.RefreshTexts();
    }

    public override async Task LoadAsync(CancellationToken ct = default)
    {
        await LoadSnapshotAsync(() => Api.GetFieldHeatAsync(HeatId, ct), Apply);
        await Clock.RefreshAsync(ct);
    }

    /// <summary>Records an attempt on the server.</summary>
    public Task SubmitAttemptAsync(Guid heatAthleteId, int attemptNumber, FieldAttemptOutcome outcome,
        int? distance, decimal? wind)
    {
        // Set before the call, so any snapshot applied afterwards is compared with the attempt
        // count taken here.
        _moveToNextUp = true;
        _enteredBy = heatAthleteId;
        // An athlete not on the sheet counts as 0 attempts, so the first attempt that shows up for
        // them ends the wait.
        _enteredBefore = Rows.FirstOrDefault(x => x.HeatAthleteId == heatAthleteId)?.AttemptCount ?? 0;
        return Run(() => Api.SubmitFieldAttemptAsync(HeatId, heatAthleteId, attemptNumber, outcome,
            distance, wind));
    }

    /// <summary>Puts an athlete out of, or back into, the competition, on the server.</summary>
    public Task SetStatusAsync(Guid heatAthleteId, ParticipationStatus status, string? reason = null) =>
        Run(() => Api.SetFieldParticipationStatusAsync(HeatId, heatAthleteId, status, reason));

    /// <summary>Marks an athlete as competing out of competition, or clears it, on the server.</summary>
    public Task SetOutOfCompetitionAsync(Guid heatAthleteId, bool outOfCompetition) =>
        Run(() => Api.SetFieldOutOfCompetitionAsync(HeatId, heatAthleteId, outOfCompetition));

    /// <summary>Removes one attempt on the server and refreshes the sheet.</summary>
    public Task RemoveAttemptAsync(Guid heatAthleteId, int attemptNumber) =>
        Run(() => Api.RemoveFieldAttemptAsync(HeatId, heatAthleteId, attemptNumber));

    public void Apply(FieldHeatInfo info)
    {
        // New athletes are added, the existing ones are updated - the sheet is never rebuilt, so editing
        // inside a row never loses its place.
        foreach (FieldAthleteInfo athlete in info.Athletes)
        {
            FieldRowViewModel? row = Rows.FirstOrDefault(x => x.HeatAthleteId == athlete.HeatAthleteId);
            if (row is null)
                Rows.Add(new FieldRowViewModel(this, athlete, info.Plan));
            else
                row.Apply(athlete, info.Plan);
        }

        Reorder(info.Plan);

        // A regroup warns first, instead of silently changing the order.
        if (_regroupSeen is false && info.Plan.RegroupApplied)
        {
            // With a null RegroupAfter the text says round 3. With an empty Advancing list it
            // counts FinalistCount instead.
            RegroupNotice = Loc.F(
                "After round {0} the order has changed: the best {1} go on, in the reverse order of the ranking. Check the new order and confirm.",
                info.Plan.RegroupAfter ?? 3,
                info.Plan.Advancing.Count > 0 ? info.Plan.Advancing.Count : info.Plan.FinalistCount);
        }
        // _regroupSeen starts null, so the first snapshot only records the state. A regroup
        // already applied at load gives no notice; only a change from false to true does.
        _regroupSeen = info.Plan.RegroupApplied;
        _phase = info.Plan.Phase;
        PlanText = DescribePlan(info.Plan);
        // With an empty bib the format leaves a double space; the Replace turns "Next up:  Name"
        // into "Next up: Name".
        NextUpText = info.Plan.NextUp is { } next && Rows.FirstOrDefault(x => x.HeatAthleteId == next) is { } nextRow
            ? Loc.F("Next up: {0} {1}", nextRow.Bib, nextRow.Name).Replace("  ", " ")
            : string.Empty;
        SetWind(info.WindMeasured, info.WindCanMeasure);
        // The status is set before the hint and the commands are refreshed, since both read it.
        SetHeatState(info.Status, info.ResultStatus);
        OnPropertyChanged(nameof(EntryHint));
        OnPropertyChanged(nameof(AllAttemptsDone));
        RefreshCommands();

        // Moving to the next athlete is asked for after saving a result, and done once the saved attempt
        // shows up in the snapshot.
        bool saved = _enteredBy is null || (info.Athletes.FirstOrDefault(x => x.HeatAthleteId == _enteredBy)
            ?.Attempts.Count > _enteredBefore);
        // The step waits until the saved attempt shows up. _enteredBy is null when no entry is
        // pending, so the first load also steps (_moveToNextUp starts true). A snapshot that still
        // lacks the new attempt leaves the flag set, so a later snapshot can step.
        if (_moveToNextUp && saved && info.Status == HeatStatus.InProgress && info.Plan.NextUp is { } up &&
            Rows.FirstOrDefault(x => x.HeatAthleteId == up) is { } upRow)
        {
            // Cleared, so later snapshots keep the judge's selection until the next
            // SubmitAttemptAsync.
            _moveToNextUp = false;
            _enteredBy = null;

            // Stepping to the one who is up; the selection is the program's choice.
            _choosingByProgram = true;
            Selected = upRow;
            _choosingByProgram = false;
            // Raised here too: if the athlete up was already selected, the setter changes nothing,
            // yet the attempt number has moved on.
            OnPropertyChanged(nameof(EntryAttemptText));
            RequestFocus(this);
        }
    }

    // --- a regroup, reviewed before entry goes on -----------------------------------------------

    private string _regroupNotice = string.Empty;

    /// <summary>The notice of a regroup, waiting for the judge to confirm the new order.</summary>
    public string RegroupNotice
    {
        get => _regroupNotice;
        private set
        {
            if (Set(ref _regroupNotice, value))
            {
                OnPropertyChanged(nameof(HasRegroupNotice));
                RefreshCommands();
            }
        }
    }

    public bool HasRegroupNotice => RegroupNotice.Length > 0;

    public AsyncCommand ConfirmRegroupCommand { get; }

    public override string? DescribeAthlete(Guid heatAthleteId)
    {
        FieldRowViewModel? row = Rows.FirstOrDefault(x => x.HeatAthleteId == heatAthleteId);
        // Trim drops the space left by an empty bib.
        return row is null ? null : $"{row.Bib} {row.Name}".Trim();
    }

    protected override Task CloseOnServerAsync() => Api.CloseFieldHeatAsync(HeatId);

    protected override void RefreshCommands()
    {
        base.RefreshCommands();
        foreach (FieldRowViewModel row in Rows)
            row.RefreshCommands();
        // The ?. allows a call before the constructor body has assigned the commands.
        EntryCommand?.RaiseCanExecuteChanged();
        EntryFoulCommand?.RaiseCanExecuteChanged();
        EntryPassCommand?.RaiseCanExecuteChanged();
        OnPropertyChanged(nameof(CanTypeEntry));
    }

    private void Reorder(FieldRoundPlanInfo plan)
    {
        // The current round's order on top; below it the athletes who did not advance, then the rest in
        // starting order.
        List<Guid> desired = plan.Order.Concat(plan.NotAdvanced)
            .Concat(Rows.OrderBy(x => x.StartingPosition).Select(x => x.HeatAthleteId))
            .Distinct().ToList();
        int target = 0;
        while (target < desired.Count)
        {
            int from = Rows.ToList().FindIndex(x => x.HeatAthleteId == desired[target]);
            // Rows are moved in place, never rebuilt, so a selected or edited row keeps its place.
            if (from >= 0 && from != target)
                Rows.Move(from, target);
            target++;
        }

        // The turn number within the current round's order; blank for athletes not in it.
        Dictionary<Guid, int> turn = plan.Order.Select((id, i) => (id, i))
            .ToDictionary(x => x.id, x => x.i + 1);
        // Turns count from 1. ToDictionary throws if Order repeats an id, so Order must hold each
        // athlete once.
        foreach (FieldRowViewModel row in Rows)
            row.TurnText = turn.TryGetValue(row.HeatAthleteId, out int order) ? order.ToString(CultureInfo.InvariantCulture) : string.Empty;
    }

    /// <summary>The round being filled, and the way the order of the round is formed.</summary>
    private static string DescribePlan(FieldRoundPlanInfo plan)
    {
        return plan.Phase switch
        {
            FieldPhase.Final => Loc.F("Round {0} of {1} - after the regroup", plan.CurrentRound, plan.TotalAttempts)
                + (plan.RegroupApplied ? ", regrouped by reverse ranking" : string.Empty),
            FieldPhase.Completed => Loc.T("All rounds are complete."),
            _ => Loc.F("Round {0} of {1}", plan.CurrentRound, plan.TotalAttempts),
        };
    }
}
