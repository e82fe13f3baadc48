using EvnoVik.Domain.Common;
using EvnoVik.Domain.Results.Field;

namespace EvnoVik.Domain.Events;

/// <summary>
/// A field event's attempt rules, as the administrator sets them.
/// </summary>
public sealed partial record AttemptRules(
    int? NumberOfAttempts,
    int? NumberOfQualified,
    bool Regroup,
    int? RegroupAfter,
    bool RegroupBeforeLast)
{
    public const int MaxAttempts = 12;

    /// <summary>Six attempts, eight to go on, a regroup after the third — the rules a jump and a throw are run under.</summary>
    public static AttemptRules FieldDefault { get; } = new(6, 8, true, 3, false);

    /// <summary>Nothing set — no attempts, no qualifying round, no regroup.</summary>
    public static AttemptRules None { get; } = new(null, null, false, null, false);

    /// <summary>Three attempts, no qualifying round, no regroup.</summary>
    public static AttemptRules Combined { get; } = new(3, null, false, null, false);

    /// <summary>Whether any rule is set: a number of attempts or of athletes who go on, or a regroup.</summary>
    public bool IsSet => NumberOfAttempts is not null || NumberOfQualified is not null || Regroup || RegroupAfter is not null || RegroupBeforeLast;

    public void Validate()
    {
        // Null attempts pass. Only a set count is checked, and it must be from 1 to 12.
        if (NumberOfAttempts is < 1 or > MaxAttempts)
        {
            throw new DomainException($"The number of attempts must be between 1 and {MaxAttempts}.");
        }

        if (NumberOfQualified is < 1)
        {
            throw new DomainException("The number of athletes who go on must be at least 1.");
        }

        if (Regroup && NumberOfAttempts is null)
        {
            throw new DomainException("A regroup needs the number of attempts.");
        }

        // With six attempts, the regroup may come after attempt 1 to 5.
        if (Regroup && (RegroupAfter is null || RegroupAfter < 1 || RegroupAfter >= NumberOfAttempts))
        {
            throw new DomainException("The regroup must come after at least one attempt and before the last one.");
        }

        if (Regroup && NumberOfQualified is null)
        {
            throw new DomainException("A regroup needs the number of athletes who go on.");
        }

        // This holds even when Regroup is false.
        if (RegroupBeforeLast && (NumberOfAttempts ?? 0) < 2)
        {
            throw new DomainException("A regroup before the last attempt needs at least two attempts.");
        }
    }

    public FieldCompetitionRules ToFieldRules()
    {
        // Null attempts fall back to six, but that fallback is used only when IsSet is true.
        var attempts = NumberOfAttempts ?? FieldDefault.NumberOfAttempts!.Value;
        if (!IsSet)
        {
            return FieldCompetitionRules.Default;
        }

        // With no count of athletes who go on, the count becomes int.MaxValue, a cap no field
        // reaches. The regroup point is passed only when Regroup is set.
        return new FieldCompetitionRules(
            attempts,
            Regroup ? RegroupAfter : null,
            NumberOfQualified ?? int.MaxValue,
            RegroupBeforeLast);
    }
}
