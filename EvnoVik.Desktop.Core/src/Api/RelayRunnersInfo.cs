using System;
using System.Collections.Generic;

namespace EvnoVik.Desktop.Core.Api;

// A starter who can be added to a relay team.
public sealed record RelayRunnerChoice(Guid AthleteId, string Name, string Bib, string Club) {
    // Text shown in the picker list.
    public string Text => $"{Bib} {Name}".Trim()
        + (string.IsNullOrWhiteSpace(Club) ? string.Empty : $"  ({Club})");
}

// Existing member runners of one relay team.
public sealed record RelayTeamRunnersInfo(
    Guid HeatAthleteId,
    IReadOnlyList<Guid?> Runners);

// All relay data needed by the runner popup.
public sealed record RelayRunnersInfo(
    int TeamSize,
    IReadOnlyList<RelayTeamRunnersInfo> Teams,
    IReadOnlyList<RelayRunnerChoice> Candidates);
