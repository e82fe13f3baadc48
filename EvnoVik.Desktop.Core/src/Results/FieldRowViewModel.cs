/*
 * Holds one athlete's row in a field heat: the recorded attempts, status, rank and best mark, plus
 * the text boxes used to enter a new attempt. Every command delegates to the owning heat view
 * model, which performs the request and reports errors. When the heat receives fresh data it calls
 * Apply with the athlete info and round plan. Apply rebuilds the displayed cells but keeps the
 * user's half-typed entry unless the row is clean or the call is forced. Editing a field marks the
 * row dirty, and a submit that completes clears the mark.
 */
using System.Globalization;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Domain.Athletes;
using ParticipationStatus = EvnoVik.Desktop.Core.Api.ParticipationStatus;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// One athlete row in the field heat. A correction names the attempt it replaces.
/// </summary>
public sealed class FieldRowViewModel : ObservableObject
{
    private readonly FieldHeatViewModel _heat;
    private string? _error;
    private ParticipationStatus _status;
    private string? _statusReason;
    private bool _outOfCompetition;
    private QualificationMark _qualification;
    private bool _isPending;
    private bool _isNextUp;
    private bool _didNotAdvance;
    private int? _rank;
    private int? _best;

    /// <summary>
    /// Commands are created before Apply runs, and Apply is forced here so the entry fields start
    /// empty or prefilled from the plan.
    /// </summary>
    public FieldRowViewModel(FieldHeatViewModel heat, FieldAthleteInfo info, FieldRoundPlanInfo plan)
    {
        _heat = heat;
        HeatAthleteId = info.HeatAthleteId;
        SubmitCommand = Command(SubmitDistanceAsync);
        FoulCommand = Command(() => SubmitFixedAsync(FieldAttemptOutcome.Foul));
        PassCommand = Command(() => SubmitFixedAsync(FieldAttemptOutcome.Pass));
        DnsCommand = StatusCommand(ParticipationStatus.Dns);
        RetiredCommand = StatusCommand(ParticipationStatus.Retired);
        DneCommand = StatusCommand(ParticipationStatus.Dne);
        // Removes the highest-numbered attempt, read when the command runs; with no attempts it
        // does nothing.
        RemoveLastAttemptCommand = new AsyncCommand(
            () => LastAttemptNumber is { } last ? _heat.RemoveAttemptAsync(HeatAthleteId, last) : Task.CompletedTask,
            () => _heat.CanEnterResults,
            _heat.ReportError);
        // The card commands are always enabled. The label is "Bib Name" trimmed, so an empty bib
        // leaves just the name.
        YellowCardCommand = new AsyncCommand(() => _heat.GiveYellowCardAsync(HeatAthleteId, $"{Bib} {Name}".Trim()),
            () => true, _heat.ReportError);
        RedCardCommand = new AsyncCommand(() => _heat.GiveRedCardAsync(HeatAthleteId, $"{Bib} {Name}".Trim()),
            () => true, _heat.ReportError);
        // Toggles the "P" mark, and only while the heat is not closed.
        ProtestCommand = new AsyncCommand(() => _heat.ToggleMarkAsync(HeatAthleteId, "P", $"{Bib} {Name}".Trim()),
            () => _heat.Status != HeatStatus.Closed, _heat.ReportError);
        // Sends the opposite of the current out-of-competition flag, so one command both sets and
        // clears it.
        VaCommand = new AsyncCommand(() => _heat.SetOutOfCompetitionAsync(HeatAthleteId, !IsOutOfCompetition),
            () => _heat.Status != HeatStatus.Closed, _heat.ReportError);
        DqCommand = StatusCommand(ParticipationStatus.Dq);
        ActiveCommand = StatusCommand(ParticipationStatus.Active);
        Apply(info, plan, force: true);
    }

    public Guid HeatAthleteId { get; }
    public string Country { get; private set; } = "";
    public int YellowCards { get; private set; }
    /// <summary>
    /// Example: Name "Ann Lee", Country "NOR" and one card give "Ann Lee  NOR  [YC]"; two or more
    /// cards show "[YRC]" instead.
    /// </summary>
    public string NameText => (Country.Length > 0 ? Name + "  " + Country : Name) + (
        YellowCards > 0 ? (YellowCards > 1 ? "  [YRC]" : "  [YC]") : "");
    public string Name { get; private set; } = "";
    public int? LastAttemptNumber { get; private set; }
    public AsyncCommand RemoveLastAttemptCommand { get; private set; }
    public AsyncCommand YellowCardCommand { get; }

    public AsyncCommand RedCardCommand { get; }

    public AsyncCommand ProtestCommand { get; }
    public string BibText => Bibs.Shown(Bib);
    public string ClubText { get; private set; } = "";
    public string Bib { get; private set; } = "";
    public string AttemptsText { get; private set; } = "";
    public int StartingPosition { get; private set; }
    public bool IsDirty { get; private set; }

    public ParticipationStatus Status
    {
        get => _status;
        private set => Set(ref _status, value);
    }

    public IReadOnlyList<string> Cells
    {
        get => _cells;
        private set => Set(ref _cells, value);
    }
    private IReadOnlyList<string> _cells = Array.Empty<string>();

    public bool IsPending
    {
        get => _isPending;
        private set => Set(ref _isPending, value);
    }

    public bool IsNextUp
    {
        get => _isNextUp;
        private set => Set(ref _isNextUp, value);
    }
    private string _turnText = "";
    public string TurnText { get => _turnText; internal set => Set(ref _turnText, value); }
    public string BestText => _best is int b ? Measure.Format(b) : "";
    public string RankText => _rank?.ToString(CultureInfo.InvariantCulture) ?? "";

    /// <summary>
    /// The did-not-advance text is passed only while the athlete is still active, so a status such
    /// as DNS takes its place.
    /// </summary>
    public string StatusText => AthleteStatusText.For(
        Status,
        _statusReason,
        _outOfCompetition,
        _didNotAdvance && Status == ParticipationStatus.Active ? Loc.T("Did not advance") : null,
        _qualification);

    public string ReasonText
    {
        get => _reasonText;
        set => Set(ref _reasonText, value);
    }
    private string _reasonText = "";

    public bool IsOutOfCompetition => _outOfCompetition;

    public string DistanceText
    {
        get => _distanceText;
        // Only a real change marks the row dirty and clears the error, because Set returns false
        // when the value is unchanged.
        set { if (Set(ref _distanceText, value)) { IsDirty = true; Error = null; } }
    }
    private string _distanceText = "";

    public string WindText
    {
        get => _windText;
        set { if (Set(ref _windText, value)) IsDirty = true; }
    }
    private string _windText = "";

    public string AttemptNumberText
    {
        get => _attemptNumberText;
        set { if (Set(ref _attemptNumberText, value)) IsDirty = true; }
    }
    private string _attemptNumberText = "";

    public string Error
    {
        get => _error;
        private set => Set(ref _error, value);
    }

    public AsyncCommand SubmitCommand { get; }
    public AsyncCommand FoulCommand { get; }
    public AsyncCommand PassCommand { get; }
    public AsyncCommand DnsCommand { get; }
    public AsyncCommand RetiredCommand { get; }
    public AsyncCommand DneCommand { get; }
    public AsyncCommand VaCommand { get; }
    public AsyncCommand DqCommand { get; }
    public AsyncCommand ActiveCommand { get; }

    /// <summary>Number of attempts already recorded.</summary>
    public int AttemptCount { get; private set; }

    /// <summary>
    /// Refreshes everything from the server. Unless forced, it keeps entry text while the row is
    /// dirty.
    /// </summary>
    public void Apply(FieldAthleteInfo info, FieldRoundPlanInfo plan, bool force = false)
    {
        AttemptCount = info.Attempts.Count;
        Name = $"{info.FirstName} {info.LastName}";
        YellowCards = info.YellowCards;
        Country = info.Country;
        // Uses the highest attempt number rather than the count, because numbers can have gaps.
        LastAttemptNumber = info.Attempts.Count == 0 ? null : info.Attempts.Max(x => x.AttemptNumber);
        OnPropertyChanged(nameof(NameText));
        Bib = info.Bib ?? "";
        StartingPosition = info.StartingPosition;
        Status = info.ParticipationStatus;
        _statusReason = info.StatusReason;
        _outOfCompetition = info.OutOfCompetition;
        _qualification = info.QualificationMark;
        // Seeds the reason from the server only when the user has not typed one, so local text is
        // never overwritten.
        if (string.IsNullOrEmpty(_reasonText) && info.StatusReason is not null) _reasonText = info.StatusReason;
        _rank = info.Rank;
        ClubText = info.Club ?? "";
        _best = info.BestDistanceCentimetres;
        _didNotAdvance = plan.NotAdvanced.Contains(info.HeatAthleteId);
        IsPending = plan.Pending.Contains(info.HeatAthleteId);
        IsNextUp = plan.NextUp == info.HeatAthleteId;
        // The length is the larger of the planned attempts and the highest recorded number, so a
        // correction beyond the plan still gets a cell. Example: 6 planned with attempt 7 recorded
        // gives 7 cells. Numbers start at 1, hence the minus one.
        var cells = new string[Math.Max(plan.TotalAttempts,
            info.Attempts.Count == 0 ? 0 : info.Attempts.Max(x => x.AttemptNumber))];
        Array.Fill(cells, "");
        // A valid attempt shows its formatted distance (0 if the distance is missing), a foul
        // shows "X", and any other outcome shows "-".
        foreach (var attempt in info.Attempts)
            cells[attempt.AttemptNumber - 1] = attempt.Outcome switch
            {
                FieldAttemptOutcome.Valid => Measure.Format(attempt.DistanceCentimetres.GetValueOrDefault()),
                FieldAttemptOutcome.Foul => "X",
                _ => "-",
            };
        Cells = cells;
        // Example: cells "7.12", "X" and "" become "7.12  |  X  |  ·".
        AttemptsText = string.Join("  |  ", cells.Select(c => c.Length == 0 ? "·" : c));
        // Backing fields are written directly so that resetting does not set IsDirty. A pending
        // athlete gets the current round prefilled; otherwise the number is left empty, so the
        // user must name the attempt to correct.
        if (force || !IsDirty)
        {
            _distanceText = "";
            _windText = "";
            _attemptNumberText = IsPending ? plan.CurrentRound?.ToString(CultureInfo.InvariantCulture) ?? "" : "";
            IsDirty = false;
        }
        // An empty property name tells bindings that every property changed, covering the fields
        // written directly above.
        OnPropertyChanged("");
    }

    /// <summary>Raises change notification for every property of this row.</summary>
    public void RefreshTexts() => OnPropertyChanged("");

    /// <summary>Re-evaluates whether each of this row's commands may run.</summary>
    public void RefreshCommands()
    {
        RemoveLastAttemptCommand.RaiseCanExecuteChanged();
        SubmitCommand.RaiseCanExecuteChanged();
        FoulCommand.RaiseCanExecuteChanged();
        PassCommand.RaiseCanExecuteChanged();
        DnsCommand.RaiseCanExecuteChanged();
        RetiredCommand.RaiseCanExecuteChanged();
        DneCommand.RaiseCanExecuteChanged();
        VaCommand.RaiseCanExecuteChanged();
        DqCommand.RaiseCanExecuteChanged();
        ActiveCommand.RaiseCanExecuteChanged();
        ProtestCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Attempts can be recorded only for an active athlete while the heat accepts results.
    /// </summary>
    private bool CanRecord() => _heat.CanEnterResults && Status == ParticipationStatus.Active;

    private AsyncCommand Command(Func<Task> execute) =>
        new(execute, CanRecord, _heat.ReportError);

    /// <summary>Status commands take no attempt number; setting the athlete active sends no
    /// reason.</summary>
    private AsyncCommand StatusCommand(ParticipationStatus status) =>
        new(() => _heat.SetStatusAsync(HeatAthleteId, status, status is ParticipationStatus.Active ? null : ReasonText),
            () => _heat.CanEnterResults && Status != status, _heat.ReportError);

    private async Task SubmitDistanceAsync()
    {
        // The threshold passed to the parser depends on the discipline: 100 for throws, 50
        // otherwise.
        var centimetres = Measure.TryParseCentimetres(DistanceText,
            metresBelow: _heat.Discipline == DisciplineType.Throw ? 100 : 50);
        // A distance that does not parse sets an error and sends nothing.
        if (centimetres is null)
        {
            Error = Loc.F("Enter a mark like {0} (metres).", _heat.MarkExample);
            return;
        }
        await SubmitAsync(FieldAttemptOutcome.Valid, centimetres);
    }

    private Task SubmitFixedAsync(FieldAttemptOutcome outcome) =>
        SubmitAsync(outcome, null);

    private async Task SubmitAsync(FieldAttemptOutcome outcome, int? distance)
    {
        // NumberStyles.None rejects signs, spaces and separators, so "+3" or " 3" fail, and zero
        // is refused as well. The message depends on whether the athlete is still due in this
        // round.
        if (!int.TryParse(AttemptNumberText, NumberStyles.None, CultureInfo.InvariantCulture,
                out var number) || number <= 0)
        {
            Error = IsPending
                ? Loc.T("Enter the attempt number.")
                : Loc.T("This athlete has taken this round. Enter the number of the attempt to correct.");
            return;
        }
        // Wind text goes through the same parser for every outcome, so a foul or pass is also
        // blocked by invalid wind.
        if (!Measure.TryParseWind(WindText, out var wind))
        {
            Error = Loc.T("Wind must be a number such as 1.2 or -0.4.");
            return;
        }
        // The error is cleared only once all input has been checked.
        Error = null;
        await _heat.SubmitAttemptAsync(HeatAthleteId, number, outcome, distance, wind);
        // Reached only if the heat call completes without throwing. On failure the row stays
        // dirty, and a later Apply keeps what was typed.
        IsDirty = false;
    }
}
