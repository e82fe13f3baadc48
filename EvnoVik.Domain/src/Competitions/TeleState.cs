using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Competitions;

/// <summary>
/// What the competition's live screen is doing right now - the cue that is up
/// and whether the show is on air - and the stopwatch set over it: either
/// running from a known start or stopped at a final reading, wind with it.
///
/// The timer is persisted as the facts it is drawn from - when the running timer
/// started, or the final reading and the wind it stopped with - not as seconds of a
/// running display, which would not survive a page being drawn in two places.
/// </summary>
public sealed class TeleState : Entity
{
    public Guid CompetitionId { get; private set; }

    /// <summary>Which cue is up.</summary>
    public string Cue { get; private set; }

    /// <summary>Whether the show is on air.</summary>
    public bool OnAir { get; private set; }

    /// <summary>Whether the timer lies over the cue.</summary>
    public bool ClockVisible { get; private set; }

    /// <summary>
    /// When the running timer's clock started, in UTC. Null unless the timer is running.
    /// </summary>
    public DateTimeOffset? ClockStartedAt { get; private set; }

    /// <summary>The final reading the stopped timer shows, in milliseconds. Null unless stopped.</summary>
    public long? ClockStoppedMs { get; private set; }

    /// <summary>The wind the stopped timer shows with the reading - for example "+0.8" or "-0.4". Null when it shows none.</summary>
    public string? ClockWind { get; private set; }

    public string Channel { get; private set; } = string.Empty;

    private TeleState() { }

    /// <summary>
    /// A new state has no cue, is off air and shows no timer until Set is called.
    /// </summary>
    public TeleState(Guid id, Guid competitionId, string channel)
    {
        Id = id;
        CompetitionId = competitionId;
        Channel = channel;
    }

    /// <summary>
    /// Each call replaces every field, so the caller sends the whole state rather than a change. A
    /// null start, reading or wind clears it.
    /// </summary>
    public void Set(string cue, bool onAir, bool clockVisible,
        DateTimeOffset? clockStartedAt, long? clockStoppedMs, string? clockWind)
    {
        Cue = cue;
        OnAir = onAir;
        ClockVisible = clockVisible;
        // The instant stays the same and only the offset becomes zero. Every display then reads
        // the same UTC start.
        ClockStartedAt = clockStartedAt?.ToUniversalTime();
        ClockStoppedMs = clockStoppedMs;
        ClockWind = clockWind;
    }
}
