namespace EvnoVik.Domain.Competitions;

/// <summary>What a screen shows.</summary>
public enum ScreenMode
{
    /// <summary>
    /// Follow is the first value, so it is what a default ScreenMode holds.
    /// </summary>
    Follow,
    /// <summary>One event's results.</summary>
    Event,
    /// <summary>The qualification summary table.</summary>
    Summary,
    /// <summary>The per-heat result table.</summary>
    Heat,
    /// <summary>Combined events: the overall standings.</summary>
    Combined,
    /// <summary>Team competitions: the team results.</summary>
    Team,
    /// <summary>A free line of text.</summary>
    Text
}
