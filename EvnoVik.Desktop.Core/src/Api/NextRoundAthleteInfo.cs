/*
 * Immutable heat-athlete row with bib, name, heat number, nullable ranks and result, qualification
 * mark and a Suggested flag.
 */
namespace EvnoVik.Desktop.Core.Api;

public sealed record NextRoundAthleteInfo(Guid HeatAthleteId, string Bib, string FirstName, string LastName, int HeatNumber, int? HeatRank, int? RoundRank, string? Result, QualificationMark QualificationMark, string? QualificationText, bool Suggested);
