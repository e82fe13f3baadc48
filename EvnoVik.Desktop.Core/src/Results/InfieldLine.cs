/*
 * Carries one line's place, bib, name and mark as text, compared by value as a record.
 */
namespace EvnoVik.Desktop.Core.Results;

public sealed record InfieldLine(string Place, string Bib, string Name, string Mark);
