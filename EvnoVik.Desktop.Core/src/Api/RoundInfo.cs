/*
 * Immutable round summary: identifier, number, type, name, heat count and finished flag.
 */
namespace EvnoVik.Desktop.Core.Api;

public sealed record RoundInfo(Guid Id, int Number, string Type, string Name, int HeatCount, bool Finished);
