/*
 * Shows a countdown for one heat's attempt clock, using the state the server returns. Apply stores
 * the reported seconds left and restarts a stopwatch. A timer then calls Tick every 250 ms, which
 * subtracts the elapsed time and formats the result as minutes and seconds. The start and stop
 * commands send their request and pass the returned state straight to Apply; RefreshAsync does the
 * same for a plain read.
 */
using System.Diagnostics;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Cis;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Mvvm;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>One heat's attempt clock. The server keeps the clock; the running digits here
/// count down from the remaining time it last reported.</summary>
public sealed partial class AttemptClockViewModel : ObservableObject, IDisposable
{
    private readonly IEvnoVikApi _api;
    private readonly Guid _heatId;
    private readonly Func<bool> _canRun;
    private readonly Timer _timer;
    /// <summary>
    /// Seconds left at the last report; null whenever the report has no clock.
    /// </summary>
    private double? _remaining;
    private int? _ruleSeconds;
    private readonly Stopwatch _since = new();
    private string _text = "";
    private string _state = "";
    private string _who = "";

    public AttemptClockViewModel(IEvnoVikApi api, Guid heatId, Func<bool> canRun, Action<Exception> report)
    {
        _api = api;
        _heatId = heatId;
        _canRun = canRun;
        // Start is offered only when the caller allows it, the rule time is known and no clock is
        // running.
        StartCommand = new AsyncCommand(
            () => SendAsync(() => _api.StartAttemptClockAsync(_heatId)),
            () => _canRun() && _ruleSeconds is not null && !IsRunning,
            report);
        StopCommand = new AsyncCommand(() => SendAsync(() => _api.StopAttemptClockAsync(_heatId)), () => IsRunning, report);
        // Created stopped; only Apply arms it.
        _timer = new Timer(_ => Tick(), null, Timeout.Infinite, Timeout.Infinite);
    }

    public string Text { get => _text; private set => Set(ref _text, value); }
    public string State { get => _state; private set => Set(ref _state, value); }
    public string Who { get => _who; private set => Set(ref _who, value); }
    /// <summary>
    /// Example: a rule of 90 seconds gives "1:30" in the label.
    /// </summary>
    public string StartText => _ruleSeconds is { } seconds
        ? Loc.F("Start the clock {0}", $"{seconds / 60}:{seconds % 60:00}")
        : Loc.T("Start the clock");

    /// <summary>True while the server reports a clock.</summary>
    public bool IsRunning => _remaining is not null;

    public AsyncCommand StartCommand { get; }
    public AsyncCommand StopCommand { get; }

    public async Task RefreshAsync(CancellationToken ct = default)
    {
        // Any failure other than cancellation is dropped, so the view keeps its previous state.
        try { Apply(await _api.GetAttemptClockAsync(_heatId, ct)); }
        catch (Exception ex) when (ex is not OperationCanceledException) { }
    }

    private async Task SendAsync(Func<Task<AttemptClockStateInfo>> call) => Apply(await call());

    public void Apply(AttemptClockStateInfo state)
    {
        _ruleSeconds = state.RuleSeconds;
        _remaining = state.Clock?.Remaining;
        // Restarted on every report so elapsed time counts from this state.
        _since.Restart();
        Who = state.Clock is { } c ? $"{c.Bib} {c.Name}".Trim() : "";
        OnPropertyChanged(nameof(IsRunning));
        OnPropertyChanged(nameof(StartText));
        Tick();
        // Runs at once and then every 250 ms while a clock runs; with no clock the timer is
        // stopped.
        _timer.Change(IsRunning ? 0 : Timeout.Infinite, IsRunning ? 250 : Timeout.Infinite);
        StartCommand.RaiseCanExecuteChanged();
        StopCommand.RaiseCanExecuteChanged();
    }

    private void Tick()
    {
        var start = _remaining;
        if (start is null) { Text = ""; State = ""; return; }
        var left = start.Value - _since.Elapsed.TotalSeconds;
        // Example: 75.3 reported and 0.5 s elapsed leaves 74.8, rounded up to 75 and shown as
        // 1:15; time past zero shows 0:00.
        var shown = (int)Math.Ceiling(Math.Max(0, left));
        Text = $"{shown / 60}:{shown % 60:00}";
        State = left <= 0 ? "over" : left <= 15 ? "warn" : "";
    }

    public void Dispose() => _timer.Dispose();
}
