/*
 * Turns a parsed FinishLynx result file, or a list of Reactime reaction rows, into a TimingPlan of
 * per-athlete changes plus warnings, without touching the heat itself. Both entry points resolve
 * each row to one ITimingTarget through Find, which tries the bib first and the lane only when no
 * bib is given. Every row that resolves to nobody, or that cannot be read, becomes a localized
 * warning instead of stopping the import. Changes are keyed by HeatAthleteId, so a later row for
 * the same athlete replaces an earlier one. Only FromLynx refuses a file whose event, round or
 * heat number names another heat.
 */
using EvnoVik.Domain.Athletes;
using ParticipationStatus = EvnoVik.Desktop.Core.Api.ParticipationStatus;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Localization;
using EvnoVik.Desktop.Core.Results;

namespace EvnoVik.Desktop.Core.Timing;

/// <summary>One athlete's timing change.</summary>
public sealed record TimingChange(
    Guid HeatAthleteId,
    string Athlete,
    long? Milliseconds = null,
    int? Place = null,
    ParticipationStatus? Status = null,
    string? Reason = null,
    int? ReactionMilliseconds = null);

/// <summary>
/// The outcome of an import: the changes to apply, the warnings to show and, from a FinishLynx
/// file, its wind reading.
/// </summary>
public sealed record TimingPlan(
    IReadOnlyList<TimingChange> Changes,
    IReadOnlyList<string> Warnings,
    decimal? Wind = null);

/// <summary>
/// One Reactime line; either Bib or Lane may be missing, and Find tries the bib first.
/// </summary>
public sealed record ReactionRow(string? Bib, int? Lane, int Milliseconds);

/// <summary>
/// Match a result file to the heat.  A file for another event, round or heat is refused,
/// and each line must resolve by bib or lane to exactly one athlete in the heat.
/// </summary>
public static class TimingImport
{
    public static TimingPlan FromLynx(
        LynxResultFile file,
        int eventNumber,
        int roundNumber,
        int heatNumber,
        IReadOnlyList<ITimingTarget> targets)
    {
        // A zero in the file counts as unset and matches any heat, so a file with event 5, round
        // 0, heat 2 is accepted for event 5, round 3, heat 2 but refused for heat 1.
        if ((file.EventNumber != 0 && file.EventNumber != eventNumber)
            || (file.RoundNumber != 0 && file.RoundNumber != roundNumber)
            || (file.HeatNumber != 0 && file.HeatNumber != heatNumber))
        {
            throw new FormatException(Loc.F(
                "The file is for event {0}, round {1}, heat {2}, not for this heat (event {3}, round {4}, heat {5}).",
                file.EventNumber, file.RoundNumber, file.HeatNumber, eventNumber, roundNumber, heatNumber));
        }

        var warnings = new List<string>();
        // Keyed by HeatAthleteId so that a second line for the same athlete overwrites the first.
        var changes = new Dictionary<Guid, TimingChange>();

        // Only the first word of the unit is compared with "M/S", ignoring case. An empty or blank
        // unit gives no warning.
        if (file.WindUnit?.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() is { } unit && !unit.Equals("M/S", StringComparison.OrdinalIgnoreCase))
        {
            warnings.Add(Loc.F("The wind is in {0}; set FinishLynx to m/s.", file.WindUnit));
        }

        foreach (var row in file.Rows)
        {
            // When both name parts are empty this is a single space, which Label drops.
            var label = Label(row.Bib, row.Lane, $"{row.FirstName} {row.LastName}");
            var target = Find(targets, row.Bib, row.Lane, label, warnings);
            if (target is null) continue;

            TimingChange change;
            // A row with a place carries a finished time; a row without one can only carry a
            // status flag.
            if (row.Place is not null)
            {
                var ms = TrackTime.TryParseMilliseconds(row.Time);
                // An unreadable time skips the whole row, so its reaction time is not taken
                // either.
                if (ms is null)
                {
                    warnings.Add(Loc.F("{0}: the time '{1}' cannot be read.", label, row.Time ?? string.Empty));
                    continue;
                }

                change = new TimingChange(target.HeatAthleteId, target.Name, Milliseconds: ms, Place: row.Place);
            }
            else
            {
                // Flags are matched exactly and case-sensitively, so a lower-case "dnf" falls to
                // the unknown case.
                var status = row.Flag switch
                {
                    "DNS" => ParticipationStatus.Dns,
                    "DNF" => ParticipationStatus.Dnf,
                    "DQ" or "DQF" or "DSQ" => ParticipationStatus.Dq,
                    _ => (ParticipationStatus?)null,
                };

                if (status is null)
                {
                    // A row with neither a place nor a flag is skipped without a warning.
                    if (!string.IsNullOrEmpty(row.Flag))
                    {
                        warnings.Add(Loc.F("{0}: the mark '{1}' is not known and was left alone.", label, row.Flag));
                    }
                    continue;
                }

                change = new TimingChange(target.HeatAthleteId, target.Name, Status: status);
            }

            // The reaction time is added both to timed rows and to rows that carry a status.
            if (ReactimeFormat.ParseMilliseconds(row.Reaction) is { } n)
            {
                change = change with { ReactionMilliseconds = n };
                if (n < ReactimeFormat.FalseStartMilliseconds)
                {
                    // n / 1000.0 turns milliseconds into seconds for the message, so 95 shows as
                    // 0.095.
                    warnings.Add(Loc.F(
                        "{0}: reaction time {1:0.000} s is under 0.100 s - a false start?",
                        target.Name,
                        n / 1000.0));
                }
            }

            // The row has already been matched, so the same athlete reached through a different
            // bib or lane spelling is caught here too.
            if (changes.ContainsKey(target.HeatAthleteId))
            {
                warnings.Add(Loc.F("{0} is in the file twice; the later line is used.", label));
            }

            changes[target.HeatAthleteId] = change;
        }

        // The change list holds one entry per athlete, built from the dictionary.
        return new TimingPlan(changes.Values.ToList(), warnings, file.Wind);
    }

    public static TimingPlan FromReactions(
        IReadOnlyList<ReactionRow> rows,
        IReadOnlyList<ITimingTarget> targets)
    {
        var warnings = new List<string>();
        var changes = new Dictionary<Guid, TimingChange>();

        foreach (var row in rows)
        {
            var target = Find(targets, row.Bib, row.Lane, Label(row.Bib, row.Lane, null), warnings);
            if (target is null) continue;

            // Values are in milliseconds, so 87 appears as 0.087 s in the warning.
            if (row.Milliseconds < ReactimeFormat.FalseStartMilliseconds)
            {
                warnings.Add(Loc.F("{0}: reaction time {1:0.000} s is under 0.100 s - a false start?", target.Name, row.Milliseconds / 1000.0));
            }

            // Unlike FromLynx, a repeated athlete is replaced here without a warning.
            changes[target.HeatAthleteId] = new TimingChange(target.HeatAthleteId, target.Name, ReactionMilliseconds: row.Milliseconds);
        }

        return new TimingPlan(changes.Values.ToList(), warnings);
    }

    private static ITimingTarget? Find(
        IReadOnlyList<ITimingTarget> targets,
        string? bib,
        int? lane,
        string label,
        List<string> warnings)
    {
        // A blank bib or "0" means no bib. Both sides go through Bibs.Shown and are compared
        // ignoring case, so any two bibs that Bibs.Shown renders alike match.
        var byBib = !string.IsNullOrWhiteSpace(bib) && bib != "0"
            ? targets.Where(
                    t => string.Equals(Bibs.Shown(t.Bib), Bibs.Shown(bib.Trim()), StringComparison.OrdinalIgnoreCase))
                .ToList()
            : [];

        if (byBib.Count == 1) return byBib[0];
        if (byBib.Count > 1)
        {
            warnings.Add(Loc.F("{0}: the bib is in the heat more than once.", label));
            return null;
        }

        // The lane is tried only when no bib was given. A bib that matches nobody is not rescued
        // by its lane: bib 99 in lane 4 is reported as not found even if someone runs in lane 4. A
        // lane held by more than one target is also reported as not found.
        if (byBib.Count == 0 && (string.IsNullOrWhiteSpace(bib) || bib == "0"))
        {
            var byLane = lane is null ? [] : targets.Where(t => t.Lane == lane).ToList();
            if (byLane.Count == 1) return byLane[0];
        }

        warnings.Add(Loc.F("{0}: there is nobody like this in the heat.", label));
        return null;
    }

    /// <summary>
    /// Builds the row's name for warnings, for example bib "12", lane 3 and no name give "bib 12,
    /// lane 3", with "bib" and "lane" passed through Loc.T.
    /// </summary>
    private static string Label(string? bib, int? lane, string? name)
    {
        var parts = new List<string>();
        if (!string.IsNullOrWhiteSpace(bib)) parts.Add(Loc.T("bib") + " " + bib);
        if (lane is not null) parts.Add(Loc.T("lane") + " " + lane.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        if (!string.IsNullOrWhiteSpace(name)) parts.Add(name.Trim());
        return string.Join(", ", parts);
    }
}
