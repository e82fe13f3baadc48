using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Domain.Athletes;
using ParticipationStatus = EvnoVik.Desktop.Core.Api.ParticipationStatus;


namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// One athlete's row in a jumping heat: a button per attempt outcome, the status shortcuts and an undo.
/// </summary>
public sealed class VerticalRowViewModel : ObservableObject
{
    private readonly VerticalHeatViewModel _heat;

    public VerticalRowViewModel(VerticalHeatViewModel heat, VerticalAthleteInfo info)
    {
        _heat = heat;
        HeatAthleteId = info.HeatAthleteId;

        ClearedCommand = AttemptCommand(VerticalAttemptOutcome.Cleared);
        FailedCommand = AttemptCommand(VerticalAttemptOutcome.Failed);
        PassedCommand = AttemptCommand(VerticalAttemptOutcome.Passed);

        JumpOffClearedCommand = JumpOffCommand(VerticalAttemptOutcome.Cleared);
        JumpOffFailedCommand = JumpOffCommand(VerticalAttemptOutcome.Failed);

        DnsCommand = StatusCommand(ParticipationStatus.Dns);
        RetiredCommand = StatusCommand(ParticipationStatus.Retired);
        DneCommand = StatusCommand(ParticipationStatus.Dne);
        // Undo asks the heat to drop this athlete's latest attempt. It is enabled on the same
        // condition as entering results.
        UndoCommand = new AsyncCommand(() => _heat.RemoveLastAttemptAsync(HeatAthleteId), () => _heat.CanEnterResults, _heat.ReportError);

        // Cards can always be given, even in a closed heat. The label is bib then name, trimmed,
        // so a missing bib leaves just the name.
        YellowCardCommand = new AsyncCommand(() => _heat.GiveYellowCardAsync(HeatAthleteId, (Bib + " " + Name).Trim()),
                                             () => true, _heat.ReportError);
        RedCardCommand = new AsyncCommand(() => _heat.GiveRedCardAsync(HeatAthleteId, (Bib + " " + Name).Trim()),
                                          () => true, _heat.ReportError);
        ProtestCommand = new AsyncCommand(() => _heat.ToggleMarkAsync(HeatAthleteId, "P", (Bib + " " + Name).Trim()),
                                          () => _heat.Status != HeatStatus.Closed, _heat.ReportError);
        // Sends the opposite of the current mark, so each press toggles it.
        VaCommand = new AsyncCommand(() => _heat.SetOutOfCompetitionAsync(HeatAthleteId, !IsOutOfCompetition),
                                     () => _heat.Status != HeatStatus.Closed, _heat.ReportError);
        DqCommand = StatusCommand(ParticipationStatus.Dq);
        ActiveCommand = StatusCommand(ParticipationStatus.Active);
        SaveInitialHeightCommand = new AsyncCommand(SaveInitialHeightAsync,
                                                    () => _heat.Status != HeatStatus.Closed, _heat.ReportError);

        // At construction no jump-off is known. Later calls to Apply bring the jump-off state.
        Apply(info, null);
    }

    /// <summary>Undoes the athlete's most recent attempt.</summary>
    public AsyncCommand UndoCommand { get; private set; }

    /// <summary>Gives this athlete a yellow card.</summary>
    public AsyncCommand YellowCardCommand { get; }

    /// <summary>Gives this athlete a red card.</summary>
    public AsyncCommand RedCardCommand { get; }

    /// <summary>Marks this athlete's result as under protest, or takes the protest off it.</summary>
    public AsyncCommand ProtestCommand { get; }

    /// <summary>The athlete's number, shown bare.</summary>
    public string BibText => Bibs.Shown(Bib);

    public System.Guid HeatAthleteId { get; }
    /// <summary>Cards already held by the athlete, shown beside their name.</summary>
    public int YellowCards { get; private set; }
    /// <summary>The athlete's name and country with any card they hold.</summary>
    public string NameText => (Country.Length > 0 ? Name + "  " + Country : Name) + (YellowCards > 0 ? (YellowCards > 1 ? "  [YRC]" : "  [YC]") : string.Empty);
    public string Name { get; private set; } = string.Empty;
    public string Country { get; private set; } = string.Empty;
    public string ClubText { get; private set; } = string.Empty;
    public string Bib { get; private set; } = string.Empty;
    public int StartingPosition { get; private set; }
    private ParticipationStatus _status;
    public ParticipationStatus Status
    {
        get => _status;
        private set => Set(ref _status, value);
    }
    private bool _isEliminated;
    public bool IsEliminated
    {
        get => _isEliminated;
        private set => Set(ref _isEliminated, value);
    }

    private bool _isInJumpOff;
    public bool IsInJumpOff
    {
        get => _isInJumpOff;
        private set => Set(ref _isInJumpOff, value);
    }

    private bool _isWaitingInJumpOff;
    public bool IsWaitingInJumpOff
    {
        get => _isWaitingInJumpOff;
        private set => Set(ref _isWaitingInJumpOff, value);
    }

    private string _historyText = string.Empty;
    /// <summary>Every attempt so far, grouped by height.</summary>
    public string HistoryText
    {
        get => _historyText;
        private set => Set(ref _historyText, value);
    }

    private int? _best;
    /// <summary>
    /// Empty until the athlete has a best height.
    /// </summary>
    public string BestText => _best is { } b ? Measure.Format(b) : string.Empty;
    public int? BestCentimetres => _best;
    private int? _rank;
    /// <summary>
    /// Invariant culture keeps the rank digits the same in any locale.
    /// </summary>
    public string RankText => _rank?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;
    private string _statusReason;
    private bool _outOfCompetition;
    private QualificationMark _qualification;
    /// <summary>
    /// "Out" is added only for an athlete who is still Active but eliminated.
    /// </summary>
    public string StatusText => AthleteStatusText.For(Status, _statusReason, _outOfCompetition,
        Status == ParticipationStatus.Active && IsEliminated ? Loc.T("Out") : null, _qualification);
    private string _reasonText = string.Empty;
    /// <summary>
    /// The reason typed for the status being given. Once set, it stays for every status after it.
    /// </summary>
    public string ReasonText
    {
        get => _reasonText;
        set => Set(ref _reasonText, value);
    }

    /// <summary>Whether the athlete is taking no part in the standings: footnote VA.</summary>
    public bool IsOutOfCompetition => _outOfCompetition;

    /// <summary>Records a clearance at the bar's current height.</summary>
    public AsyncCommand ClearedCommand { get; }

    /// <summary>Records a failure at the bar's current height.</summary>
    public AsyncCommand FailedCommand { get; }

    /// <summary>Records a pass: the bar stays where it is.</summary>
    public AsyncCommand PassedCommand { get; }

    /// <summary>Records a clearance in the jump-off to the standings.</summary>
    public AsyncCommand JumpOffClearedCommand { get; }
    /// <summary>Records a failure in the jump-off to the standings.</summary>
    public AsyncCommand JumpOffFailedCommand { get; }

    /// <summary>Marks the athlete as not starting.</summary>
    public AsyncCommand DnsCommand { get; }

    /// <summary>Marks the athlete as retired.</summary>
    public AsyncCommand RetiredCommand { get; }

    /// <summary>Sets the athlete's status to DNE.</summary>
    public AsyncCommand DneCommand { get; }

    /// <summary>Sets or takes off the out of competition mark, which changes the standings.</summary>
    public AsyncCommand VaCommand { get; }

    /// <summary>Marks the athlete as disqualified.</summary>
    public AsyncCommand DqCommand { get; }

    /// <summary>Takes the athlete off whatever status they had.</summary>
    public AsyncCommand ActiveCommand { get; }

    private string _initialHeightText = string.Empty;
    private string _startHeightText = string.Empty;
    /// <summary>The bar the athlete first attempts.</summary>
    public string InitialHeightText
    {
        get => _initialHeightText;
        set => Set(ref _initialHeightText, value);
    }
    /// <summary>The height the athlete's first attempt was recorded at.</summary>
    public string StartHeightText
    {
        get => _startHeightText;
        private set => Set(ref _startHeightText, value);
    }

    public AsyncCommand SaveInitialHeightCommand { get; }

    private string _savedInitialText = string.Empty;

    private async Task SaveInitialHeightAsync()
    {
        // Text unchanged from the last saved value sends nothing. Surrounding spaces are ignored.
        if (InitialHeightText.Trim() == _savedInitialText)
        {
            return;
        }
        int? centimetres = null;
        // An empty or blank box is sent as null, which clears the starting height.
        if (!string.IsNullOrWhiteSpace(InitialHeightText))
        {
            var value = Measure.TryParseCentimetres(InitialHeightText, 50);
            if (value is null)
            {
                // Text that won't parse stops the save with this message, and nothing is sent.
                throw new InvalidOperationException(Loc.F("Enter the bar height first, for example {0}.", _heat.MarkExample));
            }
            centimetres = value.Value;
        }
        await _heat.SetInitialHeightAsync(HeatAthleteId, centimetres);
    }

    /// <summary>
    /// Takes the settled standing. <paramref name="jumpOff"/> is null unless a jump-off is on;
    /// <paramref name="tiedForFirst"/> lists the athletes taking part in it.
    /// </summary>
    public void Apply(VerticalAthleteInfo info, JumpOffInfo? jumpOff, IReadOnlyList<System.Guid>? tiedForFirst = null)
    {
        var initial = info.InitialHeightCentimetres is { } h ? Measure.Format(h) : string.Empty;
        // A server refresh replaces the box only while it still holds the last saved value. Text
        // the official has typed but not yet saved is kept.
        if (_initialHeightText.Trim() == _savedInitialText)
        {
            _initialHeightText = initial;
            OnPropertyChanged(nameof(InitialHeightText));
        }
        // This becomes the new baseline for both the check above and the no-change check in
        // SaveInitialHeightAsync.
        _savedInitialText = initial;
        StartHeightText = info.StartHeightCentimetres is { } s ? Measure.Format(s) : string.Empty;
        Name = info.FirstName + " " + info.LastName;
        YellowCards = info.YellowCards;
        Country = info.Country;
        // NameText also depends on YellowCards and Country, so it is raised after both are set.
        OnPropertyChanged(nameof(NameText));
        Bib = info.Bib ?? string.Empty;
        StartingPosition = info.StartingPosition;
        Status = info.ParticipationStatus;
        _statusReason = info.StatusReason;
        _outOfCompetition = info.OutOfCompetition;
        _qualification = info.QualificationMark;
        // The server's reason fills the box only when it is empty. A reason the official typed
        // stays for the next status.
        if (string.IsNullOrEmpty(_reasonText) && info.StatusReason is not null)
        {
            _reasonText = info.StatusReason;
        }
        IsEliminated = info.IsEliminated;
        _rank = info.Rank;
        ClubText = info.Club ?? string.Empty;
        _best = info.BestHeightCentimetres;
        HistoryText = BuildHistory(info.Attempts);
        // The athlete counts as in the jump-off only when a jump-off is on and they are among the
        // tied athletes. A null list gives false.
        IsInJumpOff = jumpOff is not null && (tiedForFirst?.Contains(info.HeatAthleteId) ?? false);
        // The athlete is waiting only while the jump-off is undecided and they are still pending.
        // This gates the jump-off buttons.
        IsWaitingInJumpOff = jumpOff is not null && !jumpOff.IsDecided && jumpOff.Pending.Contains(info.HeatAthleteId);
        // An empty property name raises change for every property. BestText, RankText and
        // StatusText have no setters, so this is how they update.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>Raises change notification for every property.</summary>
    public void RefreshTexts() => OnPropertyChanged(string.Empty);

    /// <summary>Recomputes whether the commands can run.</summary>
    public void RefreshCommands()
    {
        UndoCommand.RaiseCanExecuteChanged();
        ClearedCommand.RaiseCanExecuteChanged();
        FailedCommand.RaiseCanExecuteChanged();
        PassedCommand.RaiseCanExecuteChanged();
        JumpOffClearedCommand.RaiseCanExecuteChanged();
        JumpOffFailedCommand.RaiseCanExecuteChanged();
        DnsCommand.RaiseCanExecuteChanged();
        RetiredCommand.RaiseCanExecuteChanged();
        DneCommand.RaiseCanExecuteChanged();
        VaCommand.RaiseCanExecuteChanged();
        DqCommand.RaiseCanExecuteChanged();
        ActiveCommand.RaiseCanExecuteChanged();
        ProtestCommand.RaiseCanExecuteChanged();
        SaveInitialHeightCommand.RaiseCanExecuteChanged();
    }

    private AsyncCommand AttemptCommand(VerticalAttemptOutcome outcome)
        => new(() => _heat.SubmitAttemptAsync(HeatAthleteId, outcome), () => _heat.CanEnterResults, _heat.ReportError);

    private AsyncCommand JumpOffCommand(VerticalAttemptOutcome outcome)
        => new(() => _heat.SubmitJumpOffAttemptAsync(HeatAthleteId, outcome),
               () => _heat.CanEnterResults && IsWaitingInJumpOff, _heat.ReportError);

    /// <summary>
    /// Going back to Active sends no reason. Every other status sends whatever is in ReasonText.
    /// </summary>
    private AsyncCommand StatusCommand(ParticipationStatus status)
        => new(() => _heat.SetStatusAsync(HeatAthleteId, status, status == ParticipationStatus.Active ? null : ReasonText),
               () => _heat.CanEnterResults && !_heat.JumpOffStarted && Status != status, _heat.ReportError);

    /// <summary>
    /// Attempts are grouped by height, lowest first, and ordered by attempt number within each
    /// height. Cleared is O, Failed is X, and any other outcome is a dash.
    /// </summary>
    private static string BuildHistory(IReadOnlyList<VerticalAttemptInfo> attempts)
    {
        var sb = new StringBuilder();
        // For example, a clearance at 150 and then a fail and a clearance at 155 give the 150 text
        // plus " O", two spaces, then the 155 text plus " XO".
        foreach (var group in attempts.GroupBy(x => x.HeightCentimetres).OrderBy(g => g.Key))
        {
            if (sb.Length > 0)
            {
                sb.Append("  ");
            }
            sb.Append(Measure.Format(group.Key)).Append(' ');
            foreach (var attempt in group.OrderBy(x => x.AttemptNumber))
            {
                sb.Append(attempt.Outcome switch
                {
                    VerticalAttemptOutcome.Cleared => 'O',
                    VerticalAttemptOutcome.Failed => 'X',
                    _ => '-',
                });
            }
        }
        return sb.ToString();
    }
}
