namespace EvnoVik.Domain.Competitions;

/// <summary>Which of a country's championships a competition is — the rules the entry check reads.</summary>
public enum CompetitionRules
{
    /// <summary>No declared championship — the ordinary rules.</summary>
    None,
    /// <summary>
    /// These carry no explicit numbers, so inserting one between them renumbers those after it.
    /// </summary>
    EstonianChampionships,
    EstonianRelayChampionships,
    EstonianCup,
    EstonianCrossCountryCup,
    EstonianWalkingCup,
    EstonianWinterHammerCup,
}
