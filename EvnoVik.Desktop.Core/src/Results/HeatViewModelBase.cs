using System.Globalization;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Desktop.Core.Offline;
using Loc = EvnoVik.Desktop.Core.Localization.Loc;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>Behavior shared by the heat pages: the heat state, Start/Close/confirm and the settings for one open heat. Each heat page is still its own view with its own view model, inheriting only the actions.</summary>
public abstract class HeatViewModelBase : ObservableObject
{
    private readonly Action<string> _setStatusMessage;
    public EvnoVik.Desktop.Core.Api.DisciplineType Discipline { get; init; }

    public string EventName { get; init; } = string.Empty;

    /// <summary>An example of what one mark looks like for this discipline and event.</summary>
    public string MarkExample => EvnoVik.Domain.Events.MarkExample.For(Enum.Parse<EvnoVik.Domain.Events.DisciplineType>(Discipline.ToString()), EventName);

    // The wind switch, on the same page as the result rows, so nobody has to leave it for the heat and come back.
    private bool _windMeasured = true;
    public bool WindMeasured { get => _windMeasured; private set => Set(ref _windMeasured, value); }

    private bool _windCanMeasure = true;
    /// <summary>False where the wind can't be switched from this page.</summary>
    public bool WindCanMeasure { get => _windCanMeasure; private set { if (Set(ref _windCanMeasure, value)) { ToggleWindCommand.RaiseCanExecuteChanged(); OnPropertyChanged(nameof(ShowWindToggle)); } } }
    public bool ShowWindToggle => WindCanMeasure && Session.CanSetWind;
    public AsyncCommand ToggleWindCommand { get; }

    protected abstract Task CloseOnServerAsync();

    protected HeatViewModelBase(IEvnoVikApi api, Guid heatId, string title, Action<string> setStatusMessage, UserSession session)
    {
        Api = api;
        Session = session;
        HeatId = heatId;
        Title = title;
        _setStatusMessage = setStatusMessage;

        // Every action goes through Run, so the page reloads after each one. The canExecute checks
        // are queried again only when RefreshCommands raises them.
        StartCommand = Command(() => Run(() => Api.StartHeatAsync(HeatId)), () => Status == HeatStatus.Ready);
        CloseCommand = Command(() => Run(CloseOnServerAsync), () => Status == HeatStatus.InProgress);
        CheckedCommand = Command(() => Run(() => Api.MarkResultsCheckedAsync(HeatId)), () => Session.CanConfirmResults && Status == HeatStatus.Closed && ResultStatus == ResultStatus.Unofficial);
        SaveSettingsCommand = Command(SaveSettingsAsync, () => true);
        ReopenCommand = Command(() => Run(() => Api.ReopenHeatAsync(HeatId)), () => Session.CanConfirmResults && Status == HeatStatus.Closed);
        OfficialCommand = Command(() => Run(() => Api.MarkResultsOfficialAsync(HeatId)), () => Session.CanConfirmResults && ResultStatus == ResultStatus.Checked);

        // The lambdas read EventId and WindMeasured when they run, so the init value set after
        // construction is seen. WindMeasured changes only through SetWind when the reload comes
        // back. This command is refreshed by the WindCanMeasure setter, not by RefreshCommands.
        ToggleWindCommand = Command(() => Run(() => Api.SetWindMeasuredAsync(EventId, !WindMeasured)), () => WindCanMeasure && EventId != Guid.Empty && Session.CanSetWind);
    }

    /// <summary>The event of this heat, used to switch the wind between measured and not. Guid.Empty on a heat page that is opened without its event, and then there is no switch either.</summary>
    public Guid EventId { get; init; }
    protected void SetWind(bool measured, bool canMeasure) { WindMeasured = measured; WindCanMeasure = canMeasure; }

    /// <summary>The API client, for the actions of the subclasses.</summary>
    protected IEvnoVikApi Api { get; }

    public UserSession Session { get; }

    /// <summary>Whether the heat settings are shown; only for those who may manage.</summary>
    public virtual bool ShowSettings => Session.CanManage;
    public Guid HeatId { get; }
    public string Title { get; }

    /// <summary>
    /// Every property derived from the status is raised here. A new status value alone therefore
    /// updates the labels and buttons.
    /// </summary>
    private HeatStatus _status;
    public HeatStatus Status
    {
        get => _status;
        private set
        {
            if (Set(ref _status, value))
            {
                OnPropertyChanged(nameof(CanEnterResults));
                OnPropertyChanged(nameof(CanStart));
                OnPropertyChanged(nameof(StatusLabel));
                OnPropertyChanged(nameof(NextStepText));
                RefreshCommands();
            }
        }
    }

    public string StatusLabel => Loc.T(Status.ToString());
    public string ResultStatusLabel => Loc.T(ResultStatus.ToString());

    private ResultStatus _resultStatus;
    public ResultStatus ResultStatus
    {
        get => _resultStatus;
        private set
        {
            if (Set(ref _resultStatus, value))
            {
                OnPropertyChanged(nameof(ResultStatusLabel));
                OnPropertyChanged(nameof(NextStepText));
                RefreshCommands();
            }
        }
    }

    /// <summary>Asks the page to put its keyboard cursor in the given row, so a referee on an external keyboard can type the next one without going to the mouse.</summary>
    public event Action<object>? FocusRequested;
    protected void RequestFocus(object row) => FocusRequested?.Invoke(row);
    public virtual void FocusFirst() { }

    /// <summary>What the arbitrator does on the page right now, in one line, so after a Start or a Close they don't have to work it out from the buttons.</summary>
    public string NextStepText => Loc.T("Next") + ": " + Loc.T(Status switch
    {
        HeatStatus.Ready => "start the heat, then enter the results.",
        HeatStatus.InProgress => "enter the results and close the heat.",
        HeatStatus.Closed => ResultStatus switch
        {
            ResultStatus.Checked => "mark the results official.",
            ResultStatus.Official => "the results are official.",
            _ => "check the results and mark them official.",
        },
        _ => "the heat has no athletes.",
    });

    public bool CanStart => Status == HeatStatus.Ready;
    public bool CanEnterResults => Status == HeatStatus.InProgress;

    /// <summary>Takes a measured wind into the heat's wind field while results can be entered and the wind is measured. Says if it was used.</summary>
    public virtual bool TakeMeasuredWind(decimal wind)
    {
        // Refused before Start, after Close, or while the wind is switched off.
        if (!CanEnterResults || !WindMeasured)
        {
            return false;
        }
        // Only fills the field, which is saved with the settings. 2.04 shows as "2.0", always with
        // a dot.
        HeatWindText = wind.ToString("0.0", CultureInfo.InvariantCulture);
        return true;
    }

    public AsyncCommand StartCommand { get; }
    public AsyncCommand CloseCommand { get; }
    public AsyncCommand CheckedCommand { get; }
    public AsyncCommand OfficialCommand { get; }
    public AsyncCommand ReopenCommand { get; }

    // Settings for this heat, typed by hand. Nothing is written on typing: they are written together when saved.
    private string _headRefereeText = string.Empty;
    public string HeadRefereeText { get => _headRefereeText; set => Set(ref _headRefereeText, value); }

    private string _secretaryText = string.Empty;
    public string SecretaryText { get => _secretaryText; set => Set(ref _secretaryText, value); }

    private string _heatWindText = string.Empty;
    public string HeatWindText { get => _heatWindText; set => Set(ref _heatWindText, value); }

    private string _remarksText = string.Empty;
    public string RemarksText { get => _remarksText; set => Set(ref _remarksText, value); }

    // The note is typed first and rides on the card. It clears with the card, so the next one isn't written over by a sentence that was about the person before.
    private string _cardNoteText = string.Empty;
    public string CardNoteText { get => _cardNoteText; set => Set(ref _cardNoteText, value); }

    /// <summary>Toggles a mark for the athlete on the server and reports whether it is now on or off.</summary>
    public async Task ToggleMarkAsync(Guid heatAthleteId, string mark, string athleteText)
    {
        var now = await Api.ToggleMarkAsync(HeatId, heatAthleteId, mark);
        _setStatusMessage($"{athleteText}: {mark} {Loc.T(now ? "on" : "off")}");
    }

    // A card carries the note that's typed for it, and then the note clears.
    public async Task GiveRedCardAsync(Guid heatAthleteId, string athleteText)
    {
        // A note that is blank or whitespace is sent as null, and any other note is trimmed.
        await Api.GiveRedCardAsync(HeatId, heatAthleteId, string.IsNullOrWhiteSpace(CardNoteText) ? null : CardNoteText.Trim());
        // The note clears only after the server call returns. If the call throws, the note stays
        // for a retry.
        CardNoteText = string.Empty;
        _setStatusMessage(Loc.T("Red card given.") + " " + athleteText);
    }

    public async Task GiveYellowCardAsync(Guid heatAthleteId, string athleteText)
    {
        // The count the server gives back is shown on the status line.
        var count = await Api.GiveYellowCardAsync(HeatId, heatAthleteId, string.IsNullOrWhiteSpace(CardNoteText) ? null : CardNoteText.Trim());
        CardNoteText = string.Empty;
        _setStatusMessage($"{Loc.T("Yellow card given.")} {athleteText} ({count})");
    }

    private bool _handTimed;
    public bool HandTimed { get => _handTimed; set => Set(ref _handTimed, value); }

    public AsyncCommand SaveSettingsCommand { get; }

    /// <summary>For what to say instead of an id when a row can't be found, so the error reads as a mark or an athlete rather than a reference.</summary>
    public abstract string DescribeAthlete(Guid heatAthleteId);

    /// <summary>
    /// An empty property name tells bindings that every property changed, so all Loc.T labels are
    /// read again.
    /// </summary>
    public virtual void RefreshLanguage() => OnPropertyChanged(string.Empty);

    public async Task LoadSettingsAsync(CancellationToken ct = default)
    {
        var settings = await Api.GetHeatSettingsAsync(HeatId, ct);
        HeadRefereeText = settings.HeadReferee ?? string.Empty;
        SecretaryText = settings.Secretary ?? string.Empty;
        // A missing wind becomes an empty field, not "0.0".
        HeatWindText = settings.Wind?.ToString("0.0", CultureInfo.InvariantCulture) ?? string.Empty;
        HandTimed = settings.HandTimed;
        RemarksText = settings.Remarks ?? string.Empty;
    }

    /// <summary>Saves the wind on its own, on top of the heat's current settings.</summary>
    protected async Task SaveWindAsync(decimal wind)
    {
        var current = await Api.GetHeatSettingsAsync(HeatId);
        await Api.SetHeatSettingsAsync(HeatId, current with { Wind = wind, Remarks = null });
        HeatWindText = wind.ToString("0.0", CultureInfo.InvariantCulture);
    }

    protected async Task SaveSettingsAsync()
    {
        // An empty wind field is saved as no wind.
        decimal? wind = null;
        if (!string.IsNullOrWhiteSpace(HeatWindText))
        {
            // A comma is read as a decimal point, so "1,2" becomes 1.2 in any culture. The
            // exception thrown here ends up on the status line through the command's error
            // handler.
            if (!decimal.TryParse(HeatWindText.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedWind))
            {
                throw new InvalidOperationException(Loc.T("The wind is a number, for example 1.2 or -0.4."));
            }
            wind = parsedWind;
        }

        // The referee and secretary are sent as null when blank. The remarks are always sent as
        // trimmed text, even when that text is empty.
        await Api.SetHeatSettingsAsync(HeatId, new HeatSettingsInfo(wind, HandTimed,
            string.IsNullOrWhiteSpace(HeadRefereeText) ? null : HeadRefereeText.Trim(),
            string.IsNullOrWhiteSpace(SecretaryText) ? null : SecretaryText.Trim(),
            RemarksText.Trim()));
        _setStatusMessage(Loc.T("Heat settings saved."));
    }

    public void ReportError(Exception ex) => _setStatusMessage(ErrorText.For(ex));

    protected void Say(string message) => _setStatusMessage(message);

    /// <summary>Sets the heat and result status and refreshes the commands.</summary>
    protected void SetHeatState(HeatStatus status, ResultStatus resultStatus)
    {
        // Status is set first and ResultStatus second. NextStepText depends on both and is raised
        // by each setter.
        Status = status;
        ResultStatus = resultStatus;
        RefreshCommands();
    }

    protected virtual void RefreshCommands()
    {
        StartCommand.RaiseCanExecuteChanged();
        CloseCommand.RaiseCanExecuteChanged();
        CheckedCommand.RaiseCanExecuteChanged();
        OfficialCommand.RaiseCanExecuteChanged();
        ReopenCommand.RaiseCanExecuteChanged();
    }

    /// <summary>Loads and applies a snapshot, where a load that finishes after a newer one has been applied is dropped, so an older copy never goes back on the screen.</summary>
    protected async Task LoadSnapshotAsync<T>(Func<Task<T>> fetch, Action<T> apply)
    {
        // Each load draws a rising ticket. If loads 1 and 2 start and 2 is applied first, the last
        // applied ticket becomes 2, and load 1 is then dropped because 1 < 2.
        var ticket = ++_loadsStarted;
        var value = await fetch();
        if (ticket < _lastAppliedLoad)
        {
            return;
        }
        _lastAppliedLoad = ticket;
        apply(value);
    }

    private long _loadsStarted, _lastAppliedLoad;

    /// <summary>
    /// Only the reload after the action is caught, and only when the failure is transient. A
    /// failure of the action itself reaches the command's ReportError.
    /// </summary>
    protected async Task Run(Func<Task> action)
    {
        await action();
        try
        {
            await LoadAsync();
        }
        catch (Exception ex) when (OfflineQueue.IsTransient(ex))
        {
            _setStatusMessage(Loc.T("Offline - the change is saved on this computer and will be sent when the connection is back."));
        }
    }

    /// <summary>
    /// Errors from every command go to the status line rather than up to the caller.
    /// </summary>
    protected AsyncCommand Command(Func<Task> execute, Func<bool> canExecute) => new(execute, canExecute, ReportError);

    public abstract Task LoadAsync(CancellationToken ct = default);
}
