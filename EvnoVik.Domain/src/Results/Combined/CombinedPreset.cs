/*
 * Holds a named combined-events preset for one sex, listing each event code with its scoring
 * formula.
 */
using EvnoVik.Domain.Athletes;
namespace EvnoVik.Domain.Results.Combined;
public sealed record CombinedPart(string EventCode, ScoreFormula Formula);
public sealed record CombinedPreset(string Key, string Name, Sex Sex, IReadOnlyList<CombinedPart> Parts, int FirstDay = 0);
