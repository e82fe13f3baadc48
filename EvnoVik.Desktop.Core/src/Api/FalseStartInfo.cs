namespace EvnoVik.Desktop.Core.Api;
using Cis;

/// <summary>
/// A false start declared on an attempt, as shown. <paramref name="Disqualified"/> is whether the rule says so;
/// <paramref name="Rule"/> spells that rule out.
/// </summary>
public sealed record FalseStartInfo(bool Disqualified, string Rule);
