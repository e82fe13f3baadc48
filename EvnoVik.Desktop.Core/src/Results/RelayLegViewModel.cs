using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Mvvm;

namespace EvnoVik.Desktop.Core.Results;

/// <summary>
/// One relay leg and the runner chosen for it.
/// </summary>
public sealed class RelayLegViewModel : ObservableObject
{
    private RelayRunnerChoice _runner;

    public RelayLegViewModel(
        int number,
        IReadOnlyList<RelayRunnerChoice> choices,
        RelayRunnerChoice runner)
    {
        // Assigned to the field, so building the leg raises no change notice. The runner is not
        // checked against Choices.
        _runner = runner;
        Number = number;
        Choices = choices;
    }

    public int Number { get; }

    public string Label => Loc.F("Leg {0}", Number);

    public IReadOnlyList<RelayRunnerChoice> Choices { get; }

    public RelayRunnerChoice Runner
    {
        get => _runner;
        set => Set(ref _runner, value);
    }

    /// <summary>The choice for a leg without a runner.</summary>
    public static RelayRunnerChoice Nobody { get; } = new(Guid.Empty, "-", null, null);
}
