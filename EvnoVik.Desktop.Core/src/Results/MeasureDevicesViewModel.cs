/*
 * Connects the distance meter and the wind gauge to the stored timing settings and to whichever
 * heat is open. Each readout reads and writes its source and port through the settings, and hands
 * every received line to TakeDistance or TakeWind. Those methods parse the line, push the value
 * into the open heat, and write the outcome on that device's status line.
 */
using System.Globalization;
using EvnoVik.Desktop.Core.Timing;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// The two measurement devices the field officer brings - the distance meter and the weather station - as one
/// readout of the same shape each.
/// </summary>
public sealed class MeasureDevicesViewModel : IDisposable
{
    private readonly Func<HeatViewModelBase?> _heat;

    public MeasureDevicesViewModel(Func<HeatViewModelBase?> heat, Timing.TimingSettings settings)
    {
        _heat = heat;
        // Each setter saves the settings at once, so a changed source or port is stored without a
        // separate save step.
        Distance = new MeasureDeviceViewModel(
            () => settings.EdmSource,
            value => { settings.EdmSource = value; settings.Save(); },
            () => settings.EdmPort,
            value => { settings.EdmPort = value; settings.Save(); },
            TakeDistance);
        Wind = new MeasureDeviceViewModel(
            () => settings.WindSource,
            value => { settings.WindSource = value; settings.Save(); },
            () => settings.WindPort,
            value => { settings.WindPort = value; settings.Save(); },
            TakeWind);
    }

    public MeasureDeviceViewModel Distance { get; }
    public MeasureDeviceViewModel Wind { get; }

    public void TakeDistance(string line)
    {
        if (MeasureParser.Distance(line) is not { } cm) { Distance.Status = "Ei saa aru: \"" + line + "\""; return; }
        // The parsed value is taken as centimetres and shown with two decimals, so 1629 becomes
        // "16.29".
        var text = (cm / 100m).ToString("0.00", CultureInfo.InvariantCulture);
        // A distance goes only to a field heat whose TakeMeasuredDistance accepts the text. For
        // any other open heat, or for none, the status line reports that it went nowhere.
        Distance.Status = _heat() is FieldHeatViewModel field && field.TakeMeasuredDistance(text)
            ? $"{text} m -> {field.Selected?.Name} ({DateTime.Now:HH:mm:ss})"
            : $"{text} m: avatud gruppi või valitud sportlast pole ({DateTime.Now:HH:mm:ss})";
    }

    public void TakeWind(string line)
    {
        if (MeasureParser.Wind(line) is not { } value) { Wind.Status = "Ei saa aru: \"" + line + "\""; return; }
        // Wind text always carries a sign unless it is zero: 1.5 gives "+1.5", -0.8 gives "-0.8",
        // and zero gives "0.0".
        var text = value.ToString("+0.0;-0.0;0.0", CultureInfo.InvariantCulture);
        // Unlike distance, wind is offered to any open heat, not only a field heat.
        Wind.Status = _heat() is { } heat && heat.TakeMeasuredWind(value)
            ? $"{text} m/s -> {heat.Title} ({DateTime.Now:HH:mm:ss})"
            : $"{text} m/s: avatud jooksu ega gruppi pole ({DateTime.Now:HH:mm:ss})";
    }

    public void Dispose()
    {
        // Disposing each readout stops its listener.
        Distance.Dispose();
        Wind.Dispose();
    }
}
