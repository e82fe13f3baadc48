using EvnoVik.Domain.Events;

namespace EvnoVik.Domain.Athletes;

/// <summary>The sex an athlete competes in — or, for an event, who may start there.</summary>
public enum Sex { Male, Female, Mixed }

/// <summary>The check that belongs with the enum itself.</summary>
public static class SexExtensions
{
    /// <summary>Whether an athlete of this sex may start in an event of <paramref name="eventSex"/> — a mixed event takes both.</summary>
    public static bool FitsEvent(this Sex athlete, Sex eventSex) => eventSex == Sex.Mixed || athlete == eventSex;

    /// <summary>The letter the federation writes this class with (M, N, X).</summary>
    public static string Letter(this Sex sex) => sex switch { Sex.Male => "M", Sex.Female => "N", _ => "X" };
}
