/*
 * Holds a field heat's statuses, round plan and athletes; both wind flags default to false.
 */
using System;
using System.Collections.Generic;

namespace EvnoVik.Desktop.Core.Api;

public sealed record FieldHeatInfo(Guid HeatId, HeatStatus Status, ResultStatus ResultStatus, FieldRoundPlanInfo Plan, IReadOnlyList<FieldAthleteInfo> Athletes, bool WindMeasured = false, bool WindCanMeasure = false);
