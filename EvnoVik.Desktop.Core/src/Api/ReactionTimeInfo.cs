using System;

namespace EvnoVik.Desktop.Core.Api;

// Reaction time of one lane.
public sealed record ReactionTimeInfo(Guid HeatAthleteId, int? ReactionTimeMilliseconds);
