using EvnoVik.Desktop.Core.Mvvm;
using EvnoVik.Desktop.Core.Timing;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// A measurement device - the distance meter or the wind gauge - as one readout of the same shape: its source,
/// its port, whether it is listening and the last status line.
/// </summary>
public sealed class MeasureDeviceViewModel : ObservableObject, IDisposable
{
    private readonly Func<string> _source;
    private readonly Action<string> _setSource;
    private readonly Func<string> _port;
    private readonly Action<string> _setPort;
    private readonly Action<string> _line;
    private LineListener? _listener;
    private string _status = "Väljas.";

    public MeasureDeviceViewModel(Func<string> source, Action<string> setSource, Func<string> port, Action<string> setPort, Action<string> line)
    {
        _source = source;
        _setSource = setSource;
        _port = port;
        _setPort = setPort;
        _line = line;
        // Start is offered only while not listening and while a source other than "off" is chosen.
        StartCommand = new(() => { Start(); return Task.CompletedTask; }, () => !IsListening && _source() != "off", ex => Status = "Viga: " + ex.Message);
        StopCommand = new(() => { Stop(); return Task.CompletedTask; }, () => IsListening, ex => Status = ex.Message);
    }

    /// <summary>Sources are offered from the one table; the combo shows their texts.</summary>
    public IReadOnlyList<string> SourceTexts => LineListener.Sources.Select(x => x.Text).ToList();

    public string SourceText
    {
        // When the stored key is not in the table, the lookup returns the default entry, whose
        // Text is null, so the first source's text is shown.
        get => LineListener.Sources.FirstOrDefault(x => x.Key == _source()).Text ?? LineListener.Sources[0].Text;
        set
        {
            // Text that is not in the table is stored as "off".
            var key = LineListener.Sources.FirstOrDefault(x => x.Text == value).Key ?? "off";
            if (key == _source()) return;
            _setSource(key);                       // the view-model owns where the value lives - one place, not two
            OnPropertyChanged();
            StartCommand.RaiseCanExecuteChanged();
        }
    }

    public string Port
    {
        get => _port();
        set { if (_port() == value) return; _setPort(value); OnPropertyChanged(); }
    }

    public bool IsListening => _listener is not null;

    public string Status { get => _status; set => Set(ref _status, value); }

    public AsyncCommand StartCommand { get; }
    public AsyncCommand StopCommand { get; }

    public void Start()
    {
        // The previous listener is stopped first, so a restart never leaves two listeners on this
        // device.
        Stop();
        var listener = new LineListener();
        // The handlers are attached before Start, so a line or problem raised at once is not lost.
        listener.Line += _line;
        listener.Problem += message => Status = "Viga: " + message;
        listener.Start(_source(), Port);
        _listener = listener;
        // The Trim drops the trailing space when no port is set.
        Status = ("Kuulan: " + SourceText + " " + Port).Trim();
        Refresh();
    }

    public void Stop()
    {
        _listener?.Dispose();
        _listener = null;
        Status = "Väljas.";
        Refresh();
    }

    /// <summary>
    /// Listening decides which of Start and Stop is enabled, so both are re-evaluated together.
    /// </summary>
    private void Refresh()
    {
        OnPropertyChanged(nameof(IsListening));
        StartCommand.RaiseCanExecuteChanged();
        StopCommand.RaiseCanExecuteChanged();
    }

    public void Dispose() => Stop();
}
