/*
 * Builds the next round of an event from its last finished round. LoadAsync finds that round,
 * fetches the server's proposal and fills one row per athlete, with suggested athletes already
 * ticked. GenerateAsync sends the ticked rows with their manual marks, and AddRoundAsync creates a
 * further round from the form fields. Both then call LoadAsync again, so the rows and the
 * remembered round ids always come from the server. Every row change re-evaluates whether
 * generating is allowed.
 */
using System.Collections.ObjectModel;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Domain.Athletes;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// One athlete competing for a place in the next round.
/// </summary>
public sealed class NextRoundRow : ObservableObject
{
    private bool _selected;
    private string _manualMark = string.Empty;

    public NextRoundRow(NextRoundAthleteInfo info)
    {
        Info = info;
        // The tick starts from the server's suggestion, so suggested athletes are chosen by
        // default.
        _selected = info.Suggested;
    }

    public NextRoundAthleteInfo Info { get; }

    public string Bib => Info.Bib ?? string.Empty;

    public string BibText => Bibs.Shown(Bib);

    public string Name => Info.FirstName + " " + Info.LastName;

    public string HeatText => Info.HeatNumber.ToString(System.Globalization.CultureInfo.InvariantCulture);

    public string PlaceText => Info.RoundRank?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty;

    public string Result => Info.Result;

    public string Mark => Info.QualificationText;

    /// <summary>
    /// Only athletes the rules did not suggest need a manual mark to go on.
    /// </summary>
    public bool CanSetManualMark => !Info.Suggested;

    public bool Selected
    {
        get => _selected;
        set => Set(ref _selected, value);
    }

    public string ManualMark
    {
        get => _manualMark;
        set
        {
            // Picking a non-empty mark also ticks the row. Clearing the mark leaves the tick as it
            // is.
            if (Set(ref _manualMark, value) && value.Length > 0) Selected = true;
        }
    }

    /// <summary>
    /// The empty entry and any unknown text give null, and GenerateAsync refuses a ticked,
    /// non-suggested row with null.
    /// </summary>
    public QualificationMark? ManualMarkValue => ManualMark switch
    {
        "qR" => QualificationMark.Referee,
        "qJ" => QualificationMark.Jury,
        "qD" => QualificationMark.Draw,
        _ => null,
    };
}

/// <summary>
/// The secretariat makes the next round from a finished round: the suggested athletes are ticked, others can be
/// added with a manual qualification mark (qR, qJ, qD), and places still short may be filled by a draw.
/// </summary>
public sealed class NextRoundViewModel : ObservableObject
{
    private readonly IEvnoVikApi _api;
    private readonly UserSession _session;
    private readonly Action<string> _report;
    /// <summary>
    /// _roundId stays null until LoadAsync finds a finished round that has a later round. While it
    /// is null, GenerateAsync does nothing.
    /// </summary>
    private Guid? _roundId;
    private Guid? _nextRoundId;
    private bool _roundFinished;
    private string? _message;
    private string _summary = string.Empty;
    /// <summary>
    /// Defaults for the add-round form: one heat named Final, with two going on by place and two by
    /// time.
    /// </summary>
    private string _newRoundHeats = "1";
    private string _newRoundName = "Final";
    private string _qualifiedByRankText = "2";
    private string _qualifiedByTimeText = "2";
    private string _normText = string.Empty;

    public NextRoundViewModel(IEvnoVikApi api, Guid eventId, string eventName, UserSession session, Action<string> report)
    {
        _api = api;
        EventId = eventId;
        EventName = eventName;
        _session = session;
        _report = report;
        // Errors from each command go through ErrorText, so a lost connection shows the offline
        // explanation instead of a raw message.
        GenerateCommand = new AsyncCommand(GenerateAsync, () => CanGenerate, ex => Message = ErrorText.For(ex));
        ReloadCommand = new AsyncCommand(LoadAsync, null, ex => Message = ErrorText.For(ex));
        AddRoundCommand = new AsyncCommand(AddRoundAsync, () => CanAddRound, ex => Message = ErrorText.For(ex));
    }

    public Guid EventId { get; }
    public string EventName { get; }
    public string Title => Localization.Loc.F("{0} - next round", EventName);
    public ObservableCollection<NextRoundRow> Rows { get; } = [];

    /// <summary>
    /// The first, empty entry means no manual mark.
    /// </summary>
    public static IReadOnlyList<string> ManualMarks { get; } = ["", "qR", "qJ", "qD"];

    public string Summary
    {
        get => _summary;
        private set => Set(ref _summary, value);
    }

    public string? Message
    {
        get => _message;
        private set => Set(ref _message, value);
    }

    /// <summary>The next round is made only by the secretariat, from a finished round, with at least one athlete chosen.</summary>
    public bool CanGenerate => _session.CanConfirmResults && _roundFinished && _nextRoundId is not null && Rows.Any(x => x.Selected);

    /// <summary>Adding a round is the administrator's, as creating the event itself is.</summary>
    public bool CanAddRound => _session.Roles.Contains(UserSession.Administrator);

    /// <summary>
    /// The draw is on by default.
    /// </summary>
    private bool _draw = true;

    /// <summary>A place that is still short is filled by the draw.</summary>
    public bool Draw
    {
        get => _draw;
        set => Set(ref _draw, value);
    }

    public string NewRoundHeats { get => _newRoundHeats; set => Set(ref _newRoundHeats, value); }
    public string NewRoundName { get => _newRoundName; set => Set(ref _newRoundName, value); }
    public string QualifiedByRankText { get => _qualifiedByRankText; set => Set(ref _qualifiedByRankText, value); }
    public string QualifiedByTimeText { get => _qualifiedByTimeText; set => Set(ref _qualifiedByTimeText, value); }
    public string NormText { get => _normText; set => Set(ref _normText, value); }

    public AsyncCommand AddRoundCommand { get; }
    public AsyncCommand GenerateCommand { get; }
    public AsyncCommand ReloadCommand { get; }

    /// <summary>Re-reads every text after the language has changed.</summary>
    public void RefreshLanguage() => OnPropertyChanged(string.Empty);

    public async Task LoadAsync()
    {
        // All state is cleared first, so if a server call fails, nothing from the previous load
        // can still be generated.
        Message = null;
        Rows.Clear();
        _roundId = null;
        _nextRoundId = null;
        _roundFinished = false;
        var rounds = (await _api.GetRoundsAsync(EventId)).OrderBy(x => x.Number).ToList();
        // Picks the last finished round that still has a later one. With rounds 1 and 2 finished
        // and round 3 open, this is round 2; with round 1 finished and round 2 open, it is round
        // 1.
        var from = rounds.LastOrDefault(x => x.Finished && rounds.Any(y => y.Number > x.Number));
        if (from is null)
        {
            Summary = string.Empty;
            // Fewer than two rounds means there is no next round at all; otherwise no earlier
            // round has finished.
            Message = rounds.Count < 2
                ? Localization.Loc.T("This event has no next round yet. The administrator adds it (semifinal, final ...).")
                : Localization.Loc.T("No round has finished yet. Close every heat of the round first.");
            Raise();
            return;
        }
        // The rounds are sorted by number, so this is the round directly after the one chosen.
        var next = rounds.First(x => x.Number > from.Number);
        var proposal = await _api.GetNextRoundAsync(from.Id);
        _roundId = from.Id;
        _nextRoundId = proposal.NextRoundId;
        _roundFinished = proposal.RoundFinished;
        // The heat count of the next round comes from the proposal, not from the round list.
        Summary = $"{Localization.Loc.T(from.Name)} ({Heats(from.HeatCount)})  ->  {Localization.Loc.T(next.Name)} ({Heats(proposal.NextRoundHeatCount)})";
        foreach (var athlete in proposal.Athletes)
        {
            var row = new NextRoundRow(athlete);
            // Any change in a row, such as a tick or a mark, updates CanGenerate and the Generate
            // button.
            row.PropertyChanged += (_, _) => Raise();
            Rows.Add(row);
        }
        // Users without the confirm right still see the rows, but CanGenerate stays false for
        // them.
        if (!_session.CanConfirmResults)
            Message = Localization.Loc.T("Only the secretariat can make the next round.");
        Raise();
    }

    public async Task AddRoundAsync()
    {
        Message = null;
        // NumberStyles.None rejects signs, spaces and decimals, so "-1" or " 2" fails, and zero is
        // refused separately.
        if (!int.TryParse(NewRoundHeats, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var heats) || heats < 1)
        {
            Message = Localization.Loc.T("Write how many heats the new round has (1 or more).");
            return;
        }
        // Zero is allowed for both counts; only text that is not a plain whole number is refused.
        if (!int.TryParse(QualifiedByRankText, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var byRank)
            || !int.TryParse(QualifiedByTimeText, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var byTime))
        {
            Message = Localization.Loc.T("Write how many go on by place and by time (0 or more).");
            return;
        }
        int? norm = null;
        if (!string.IsNullOrWhiteSpace(NormText))
        {
            if (!decimal.TryParse(NormText.Replace(',', '.'), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out var metres) || metres <= 0)
            {
                Message = Localization.Loc.T("The standard is written in metres, e.g. 7.20.");
                return;
            }
            // The standard is stored in centimetres, rounded half away from zero: 7.2 gives 720
            // and 7.205 gives 721. Since no sign is allowed and zero is refused, only positive
            // values get here.
            norm = (int)Math.Round(metres * 100, MidpointRounding.AwayFromZero);
        }
        // A blank name is sent as null.
        await _api.AddRoundAsync(EventId, heats, string.IsNullOrWhiteSpace(NewRoundName) ? null : NewRoundName.Trim(), byRank, byTime, norm);
        _report(Localization.Loc.F("Round added: {0} ({1}).", NewRoundName, Heats(heats)));
        // Reloading shows the new round and may change which round is the next one.
        await LoadAsync();
    }

    public async Task GenerateAsync()
    {
        if (_roundId is not { } fromRound)
            return;
        Message = null;
        var chosen = Rows.Where(x => x.Selected).ToList();
        // One ticked, non-suggested athlete without a valid mark stops the whole request, and
        // nothing is sent.
        var unjudged = chosen.FirstOrDefault(x => !x.Info.Suggested && x.ManualMarkValue is null);
        if (unjudged is not null)
        {
            Message = Localization.Loc.F("{0} did not qualify by the rules: choose qR, qJ or qD, or untick the athlete.", unjudged.Name);
            return;
        }
        // Each pick carries the heat-athlete id and the manual mark, which is null for an athlete
        // going on by the rules.
        var picks = chosen.Select(x => new NextRoundSelectionInfo(x.Info.HeatAthleteId, x.ManualMarkValue)).ToList();
        // The Draw flag decides whether places that are still short are filled by the draw.
        var next = await _api.GenerateNextRoundAsync(fromRound, picks, draw: Draw);
        _report(Localization.Loc.F("Next round made: {0} athlete(s) in {1}.", chosen.Count, Heats(next.NextRoundHeatCount)));
        await LoadAsync();
    }

    private void Raise()
    {
        // The property notice refreshes bindings on CanGenerate, and the command notice re-enables
        // or disables the Generate button.
        OnPropertyChanged(nameof(CanGenerate));
        GenerateCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Picks the singular text for exactly one heat.
    /// </summary>
    private static string Heats(int count)
        => count == 1 ? Localization.Loc.T("1 heat") : Localization.Loc.F("{0} heats", count);
}
