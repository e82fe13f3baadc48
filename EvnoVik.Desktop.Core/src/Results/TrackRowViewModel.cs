/*
 * Holds one athlete's row in a track heat: name, bib, lane, status, rank, reaction time, and the
 * editable texts for time, finish order and wind. Every action is delegated to the owning
 * TrackHeatViewModel, which saves, applies rules and reports errors. The row itself only parses
 * its own inputs and tracks whether they are unsaved. Apply copies server data into the row but
 * keeps edited texts unless forced. Most command states read heat state, so the heat calls
 * RefreshCommands when that state changes.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Desktop.Core.Timing;

using EvnoVik.Domain.Athletes;
using ParticipationStatus = EvnoVik.Desktop.Core.Api.ParticipationStatus;

namespace EvnoVik.Desktop.Core.Results;

// Üks jooksja jooksu tulemuse sisestuse reas: aeg teksti, sõidu järjekord ja
// staatus kõrvuti ning rida lehele. Ta teab üksnes enda sisendi kohta; jooksu
// protsessi otsusteks on üks rida liiga õhuke teadmine.
public sealed class TrackRowViewModel : ObservableObject, ITimingTarget
{
    private readonly TrackHeatViewModel _heat;
    private ParticipationStatus _status;
    private int? _rank;
    private string? _error;
    private string? _statusReason;
    private bool _outOfCompetition;
    private QualificationMark _qualification;
    private int? _reactionMilliseconds;

    public Guid HeatAthleteId { get; }
    public AsyncCommand YellowCardCommand { get; }
    public AsyncCommand RedCardCommand { get; }
    public AsyncCommand ProtestCommand { get; }
    public AsyncCommand LaneInfringementCommand { get; }
    public string BibText => Bibs.Shown(Bib);

    public string Name { get; private set; } = string.Empty;
    public string FirstName { get; private set; } = string.Empty;
    public string LastName { get; private set; } = string.Empty;
    public string Bib { get; private set; } = string.Empty;
    public string ClubText { get; private set; } = string.Empty;
    public string MembersText { get; private set; } = string.Empty;
    public string Country { get; private set; } = string.Empty;
    public int YellowCards { get; private set; }
    public string NameText
    {
        get
        {
            // Example: "Mari Tamm (A, B)  EST  [YC]". Two or more yellow cards show "[YRC]"
            // instead.
            var name = MembersText.Length == 0 ? Name : $"{Name} ({MembersText})";
            name += Country.Length > 0 ? $"  {Country}" : string.Empty;
            return YellowCards <= 0
                ? name
                : name + (YellowCards <= 1 ? "  [YC]" : "  [YRC]");
        }
    }
    public int? Lane { get; private set; }

    public int? ReactionMilliseconds => _reactionMilliseconds;

    /// <summary>
    /// Milliseconds are shown as seconds with three decimals: -45 becomes "-0.045" and 1234 becomes
    /// "1.234".
    /// </summary>
    public string ReactionText => _reactionMilliseconds is int value
        ? $"{(value < 0 ? "-" : string.Empty)}{Math.Abs(value) / 1000}." +
          $"{Math.Abs(value) % 1000:000}"
        : string.Empty;
    public bool IsDirty { get; private set; }

    private string _timeText = string.Empty;
    /// <summary>
    /// Set returns true only when the value actually changes, so only a real edit marks the row
    /// unsaved and clears a stale parse error.
    /// </summary>
    public string TimeText { get => _timeText; set { if (Set(ref _timeText, value)) { IsDirty = true; Error = null; } } }

    private string _finishOrderText = string.Empty;
    public string FinishOrderText { get => _finishOrderText; set { if (Set(ref _finishOrderText, value)) IsDirty = true; } }

    private string _windText = string.Empty;
    public string WindText { get => _windText; set { if (Set(ref _windText, value)) IsDirty = true; } }

    /// <summary>
    /// StatusText depends on Status, so it is announced along with it.
    /// </summary>
    public ParticipationStatus Status { get => _status; private set { if (Set(ref _status, value)) OnPropertyChanged(nameof(StatusText)); } }
    public string StatusText => AthleteStatusText.For(Status, _statusReason, _outOfCompetition, extra: null, _qualification);
    // Oleku põhjus või rakendatud reegel; antakse kaasa staatuse määramisel.
    private string _reasonText = string.Empty;
    public string ReasonText { get => _reasonText; set => Set(ref _reasonText, value); }
    public bool IsOutOfCompetition => _outOfCompetition;

    public int? Rank { get => _rank; private set { if (Set(ref _rank, value)) OnPropertyChanged(nameof(RankText)); } }
    public string RankText => Rank?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;

    public string? Error { get => _error; private set => Set(ref _error, value); }

    public AsyncCommand SubmitCommand { get; }
    public AsyncCommand DnsCommand { get; }
    public AsyncCommand DnfCommand { get; }
    public AsyncCommand DqCommand { get; }
    public AsyncCommand ClearTimeCommand { get; }
    public AsyncCommand FalseStartCommand { get; }
    public AsyncCommand DneCommand { get; }
    public AsyncCommand VaCommand { get; }
    public AsyncCommand ActiveCommand { get; }

    public TrackRowViewModel(TrackHeatViewModel heat, TrackHeatAthleteInfo info)
    {
        _heat = heat;
        HeatAthleteId = info.HeatAthleteId;

        // Submitting is enabled only while the heat accepts results, and any failure goes to the
        // heat's error reporting.
        SubmitCommand = new AsyncCommand(SubmitAsync, () => _heat.CanEnterResults, _heat.ReportError);

        DnsCommand = StatusCommand(ParticipationStatus.Dns);
        DnfCommand = StatusCommand(ParticipationStatus.Dnf);
        DqCommand = StatusCommand(ParticipationStatus.Dq);
        DneCommand = StatusCommand(ParticipationStatus.Dne);
        ClearTimeCommand = new AsyncCommand(() => _heat.ClearResultAsync(HeatAthleteId),
            () => _heat.CanEnterResults, _heat.ReportError);
        FalseStartCommand = new AsyncCommand(async () =>
        {
            // The label is bib and name; with an empty bib, Trim leaves only the name.
            var result = await _heat.FalseStartAsync(HeatAthleteId, $"{Bib} {Name}".Trim());
            // When the false start leads to disqualification, the rule the heat returns becomes
            // the reason, ready to be passed with a later status change.
            if (result is { Disqualified: true }) ReasonText = result.Rule;
        },
            () => _heat.CanEnterResults, _heat.ReportError);
        // Sportlase saab tagasi aktiivseks panna ka pärast muud staatust.
        ActiveCommand = StatusCommand(ParticipationStatus.Active);

        // Kaardid on nähtused, mis võivad juhtuda ka pärast tulemuste sisestust.
        YellowCardCommand = new AsyncCommand(() => _heat.GiveYellowCardAsync(HeatAthleteId, $"{Bib} {Name}".Trim()), () => true, _heat.ReportError);
        // Like the yellow card, a red card is always available, whatever the state of the heat.
        RedCardCommand = new AsyncCommand(() => _heat.GiveRedCardAsync(HeatAthleteId, $"{Bib} {Name}".Trim()), () => true, _heat.ReportError);
        // "P" and "L" are marks the heat toggles on and off; both stay available until the heat is
        // closed.
        ProtestCommand = new AsyncCommand(() => _heat.ToggleMarkAsync(HeatAthleteId, "P", $"{Bib} {Name}".Trim()), () => _heat.Status != HeatStatus.Closed, _heat.ReportError);
        LaneInfringementCommand = new AsyncCommand(() => _heat.ToggleMarkAsync(HeatAthleteId, "L", $"{Bib} {Name}".Trim()), () => _heat.Status != HeatStatus.Closed, _heat.ReportError);
        // Sends the opposite of the current out-of-competition flag, so each press flips it.
        VaCommand = new AsyncCommand(() => _heat.SetOutOfCompetitionAsync(HeatAthleteId, !IsOutOfCompetition), () => _heat.Status != HeatStatus.Closed, _heat.ReportError);

        // Forcing here fills the editable texts from the server data even though the row starts
        // out clean.
        Apply(info, force: true);
    }

    public void Apply(TrackHeatAthleteInfo info, bool force = false)
    {
        Name = $"{info.FirstName} {info.LastName}";
        YellowCards = info.YellowCards;
        Country = info.Country;
        OnPropertyChanged(nameof(NameText));
        FirstName = info.FirstName;
        LastName = info.LastName;
        Bib = info.Bib ?? string.Empty;
        Lane = info.Lane;
        Status = info.ParticipationStatus;
        _statusReason = info.StatusReason;
        _outOfCompetition = info.OutOfCompetition;
        _qualification = info.QualificationMark;
        _reactionMilliseconds = info.ReactionTimeMilliseconds;
        // The reason is filled from the server only when it is empty, so a reason the user has
        // already typed is kept; the backing field is written without a change event, and the full
        // refresh below covers it.
        if (string.IsNullOrEmpty(_reasonText) && info.StatusReason is not null) _reasonText = info.StatusReason;
        Rank = info.Rank;
        ClubText = info.Club ?? string.Empty;
        MembersText = info.Members;

        // Juba sisestatud, salvestamata väärtusi serveri andmed üle ei kirjuta.
        if (force || !IsDirty)
        {
            // Aeg vormindatakse jooksu täpsusega.
            _timeText = info.DisplayTimeMilliseconds is { } ms ? TrackTime.Format(ms, _heat.Precision) : string.Empty;
            _finishOrderText = info.FinishOrder?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
            _windText = info.Wind?.ToString("0.0", CultureInfo.InvariantCulture) ?? string.Empty;
            // The backing fields are written directly because the public setters would mark the
            // row dirty again.
            IsDirty = false;
        }

        // An empty property name announces a change of every property, which also covers the
        // fields that were set without events.
        OnPropertyChanged(string.Empty);
    }

    // Keele vahetusel uuendatakse tekstid ilma andmeid uuesti rakendamata.
    public void RefreshTexts() => OnPropertyChanged(string.Empty);

    /// <summary>
    /// The yellow and red card commands are not refreshed because they are always enabled.
    /// </summary>
    public void RefreshCommands()
    {
        SubmitCommand.RaiseCanExecuteChanged();
        DnsCommand.RaiseCanExecuteChanged();
        DnfCommand.RaiseCanExecuteChanged();
        DqCommand.RaiseCanExecuteChanged();
        ClearTimeCommand.RaiseCanExecuteChanged();
        FalseStartCommand.RaiseCanExecuteChanged();
        DneCommand.RaiseCanExecuteChanged();
        VaCommand.RaiseCanExecuteChanged();
        ActiveCommand.RaiseCanExecuteChanged();
        ProtestCommand.RaiseCanExecuteChanged();
        LaneInfringementCommand.RaiseCanExecuteChanged();
    }

    private async Task SubmitAsync()
    {
        // A time that does not parse stops submission with an example in the heat's format; the
        // finish order and wind are not checked.
        if (TrackTime.TryParseMilliseconds(TimeText) is not { } milliseconds)
        {
            Error = Loc.F("Enter a time like {0}.", _heat.MarkExample);
            return;
        }

        // Sõidu järjekord ja tuul on valikulised.
        int? finishOrder = null;
        if (!string.IsNullOrWhiteSpace(FinishOrderText))
        {
            // NumberStyles.None rejects signs, spaces and separators, so "+3" and " 3" fail, and
            // "0" fails the positivity check.
            if (!int.TryParse(FinishOrderText, NumberStyles.None, CultureInfo.InvariantCulture, out var value) || value <= 0)
            {
                Error = Loc.T("Finish order must be a positive number.");
                return;
            }
            finishOrder = value;
        }

        decimal? wind = null;
        if (!string.IsNullOrWhiteSpace(WindText))
        {
            // A comma is read as the decimal point, so "1,2" becomes 1.2; exponents and thousands
            // separators are rejected.
            if (!decimal.TryParse(WindText.Replace(',', '.'), NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var value))
            {
                Error = Loc.T("Wind must be a number such as 1.2 or -0.4.");
                return;
            }
            wind = value;
        }

        Error = null;
        // Sisestatud tuul näidatakse ka jooksu tuulena, kui jooksul tuult mõõdetakse.
        if (wind is { } measured && _heat.WindMeasured) _heat.ShowRaceWind(measured);
        // IsDirty is cleared only after the heat has saved; if saving throws, the row stays
        // unsaved and keeps its texts against the next Apply.
        await _heat.SubmitResultAsync(HeatAthleteId, milliseconds, finishOrder, wind);
        IsDirty = false;
    }

    /// <summary>
    /// Sends ReasonText as the reason for every status except Active, which sends null. The command
    /// is disabled while the athlete already has that status.
    /// </summary>
    private AsyncCommand StatusCommand(ParticipationStatus status)
        => new(() => _heat.SetStatusAsync(HeatAthleteId, status, status == ParticipationStatus.Active ? null : ReasonText),
            () => _heat.CanEnterResults && Status != status, _heat.ReportError);
}
