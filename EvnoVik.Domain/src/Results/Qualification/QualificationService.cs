using EvnoVik.Domain.Events;

namespace EvnoVik.Domain.Results.Qualification;

/// <summary>
/// Turns plain facts (a finished result, a heat rank, records) into
/// qualification marks for a round's results. Deliberately free of
/// persistence and entity knowledge – callers adapt their entities to
/// <see cref="QualificationCandidate"/> and apply the returned marks.
/// </summary>
public sealed class QualificationService
{
    /// <summary>
    /// Assigns track qualification: rank within the heat / a time
    /// threshold. A tie in the round rank at the time threshold is decided
    /// by the time to the thousandth; equal times all qualify.
    /// </summary>
    public IReadOnlyDictionary<Guid, QualificationMark> AssignTrack(
        IReadOnlyList<QualificationCandidate> candidates,
        QualificationRules rules)
    {
        // ToDictionary throws on a duplicate HeatAthleteId. Every candidate starts unmarked, so
        // the result always holds one entry per candidate.
        var marks = candidates.ToDictionary(x => x.HeatAthleteId, _ => QualificationMark.None);

        // A value of zero or less turns off place qualification. Heat ranks tied at the threshold
        // all qualify, so a heat can yield more than QualifiedByRank places.
        if (rules.QualifiedByRank > 0)
            foreach (var candidate in candidates.Where(x => x.HeatRank <= rules.QualifiedByRank))
                marks[candidate.HeatAthleteId] = QualificationMark.Place;

        // Only candidates not qualified by place and holding a round rank compete for time slots.
        // A missing time sorts last within its rank.
        var byRoundRank = candidates
            .Where(x => marks[x.HeatAthleteId] == QualificationMark.None && x.RoundRank is not null)
            .OrderBy(x => x.RoundRank)
            .ThenBy(x => Thousandths(x) ?? long.MaxValue)
            .ToList();

        // Athletes placed beyond the place count of their heat (ties at the
        // place threshold) take their slots from the time qualifiers.
        var placeFillCount = rules.QualifiedByRank <= 0
            ? 0
            : candidates
                .Where(x => x.HeatId is not null && marks[x.HeatAthleteId] == QualificationMark.Place)
                .GroupBy(x => x.HeatId)
                .Sum(g => Math.Max(0, g.Count() - rules.QualifiedByRank));

        // Example: QualifiedByTime 4, one heat with 3 place qualifiers against QualifiedByRank 2
        // gives placeFillCount 1, leaving 3 time slots before ties are added.
        foreach (var candidate in WithTies(byRoundRank, Math.Max(0, rules.QualifiedByTime - placeFillCount), byThousandths: true))
            marks[candidate.HeatAthleteId] = QualificationMark.TimeOrRank;

        return marks;
    }

    /// <summary>
    /// Assigns field qualification: reach the length / the round position.
    /// All athletes tied at the position threshold qualify; athletes who
    /// reached the length keep their mark and count towards the places.
    /// </summary>
    public IReadOnlyDictionary<Guid, QualificationMark> AssignField(
        IReadOnlyList<QualificationCandidate> candidates,
        QualificationRules rules)
    {
        var marks = candidates.ToDictionary(x => x.HeatAthleteId, _ => QualificationMark.None);

        if (rules.NormCentimetres is { } norm)
            foreach (var candidate in candidates.Where(x => x.BestValueCentimetres >= norm))
                marks[candidate.HeatAthleteId] = QualificationMark.Place;

        var lengthFillCount = candidates.Count(x => marks[x.HeatAthleteId] == QualificationMark.Place);
        // Example: QualifiedByRank 8 with 3 athletes over the length leaves 5 slots. With 9 over
        // the length, none are filled by rank.
        var missing = Math.Max(0, rules.QualifiedByRank - lengthFillCount);

        var fill = candidates
            .Where(x => marks[x.HeatAthleteId] == QualificationMark.None && x.RoundRank is not null)
            .OrderBy(x => x.RoundRank)
            .ToList();

        // Ties are decided by round rank alone, so everyone sharing the cut rank qualifies.
        foreach (var candidate in WithTies(fill, missing, byThousandths: false))
            marks[candidate.HeatAthleteId] = QualificationMark.TimeOrRank;

        return marks;
    }

    /// <summary>
    /// Takes <paramref name="count"/> candidates from a list ordered best
    /// first, plus all further candidates tied with the last taken one
    /// (by round rank and, if requested, by time to the thousandth).
    /// </summary>
    private static IEnumerable<QualificationCandidate> WithTies(
        IReadOnlyList<QualificationCandidate> rankedBestFirst,
        int count,
        bool byThousandths = false)
    {
        // Zero or negative slots select nobody.
        if (count <= 0)
            return [];

        if (count >= rankedBestFirst.Count)
            return rankedBestFirst;

        // Both callers drop candidates without a round rank, so the value here is never null.
        var cutRank = rankedBestFirst[count - 1].RoundRank!.Value;
        var cutTime = byThousandths ? Thousandths(rankedBestFirst[count - 1]) : null;

        // At the cut rank, a candidate without a time also qualifies, as does everyone if the cut
        // candidate has no time.
        return rankedBestFirst.Where(x =>
            x.RoundRank < cutRank
            || (x.RoundRank == cutRank
                && (cutTime is null || Thousandths(x) is not { } time || time <= cutTime.Value)));
    }

    /// <summary>
    /// Rounds up to whole thousandths: 10_123_001 becomes 10124, and 10_123_000 stays 10123.
    /// </summary>
    private static long? Thousandths(QualificationCandidate x)
        => x.RawMicroseconds is { } micro ? (micro + 999) / 1000 : null;
}
