namespace EvnoVik.Domain.Events;

/// <summary>
/// Wind policy: a result is wind-aided above 2.0 m/s
/// (yrti tulemuste vormistamise juhis 5.3.1).
/// </summary>
public static class WindPolicy
{
    /// <summary>The legal wind limit in m/s.</summary>
    public const decimal LegalLimit = 2.0m;

    /// <summary>
    /// Above 2.0 m/s the result is wind-aided; no reading counts as not wind-aided.
    /// </summary>
    public static bool IsWindAided(decimal? wind) => wind is > LegalLimit;

    /// <summary>
    /// Can an entered wind, or its absence, count as the measurement of this
    /// event (yrti tulemuste vormistamise juhis 4.8.14)?
    ///
    /// No measurement is taken indoors or for an event that cannot measure wind;
    /// otherwise an explicit override decides, and failing that the event's
    /// requirement together with the competition setting.
    /// </summary>
    public static bool IsMeasured(bool? windOverride, EventDefinition definition, bool indoor,
        bool competitionMeasures = true)
    {
        // Indoors, or for an event that cannot measure wind, the answer is false even when the
        // override is true.
        if (indoor || !definition.CanMeasureWind) return false;
        // An override of false wins over a required measurement. With no override, both the
        // event's requirement and the competition setting must be true.
        return windOverride ?? (definition.RequiresWind && competitionMeasures);
    }

    /// <summary>
    /// Does a result count as measured by default, with no override and a
    /// competition that measures wind?
    /// </summary>
    public static bool IsMeasuredByDefault(EventDefinition definition, bool indoor)
        => IsMeasured(null, definition, indoor);
}
