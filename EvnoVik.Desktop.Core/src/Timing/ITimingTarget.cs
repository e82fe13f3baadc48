namespace EvnoVik.Desktop.Core.Timing;

/// <summary>
/// One lane as the timing console sees it: the hardware number (lane order) and the athlete in it.
/// The bib is what the clock writes on the printed time slip, so the operator matches slip to lane.
/// </summary>
public interface ITimingTarget
{
    /// <summary>The athlete's row in this heat.</summary>
    Guid HeatAthleteId { get; }

    /// <summary>Bib number.</summary>
    string Bib { get; }

    /// <summary>Lane in the heat.</summary>
    int? Lane { get; }

    /// <summary>Display name.</summary>
    string Name { get; }
}

/// <summary>What kind of reading the clock or signal controller sent (TIMY2 and Brower).</summary>
public enum TimingSignalKind
{
    /// <summary>Start (TIMY2 'A' with channel 1, or Brower's channel 0).</summary>
    Start,

    /// <summary>False start (Brower channel -1; TIMY2 sends no 'B').</summary>
    FalseStart,

    /// <summary>Line crossing — a place for each active channel.</summary>
    Finish,

    /// <summary>Wind gauge: speed in m/s and direction in degrees.</summary>
    Wind,

    /// <summary>Periodic intermediate time; Brower keeps the separate elapsed value.</summary>
    Running,
}
