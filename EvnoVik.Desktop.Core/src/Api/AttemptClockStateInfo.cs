/*
 * Bundles an attempt clock with an optional athlete id and optional rule seconds.
 */
using EvnoVik.Desktop.Core.Cis;

namespace EvnoVik.Desktop.Core.Api;

public sealed record AttemptClockStateInfo(AttemptClockInfo Clock, Guid? UpHeatAthleteId, int? RuleSeconds);
