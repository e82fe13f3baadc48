// Stand-in for the results server (not part of this product): Domain values as the wire writes them.
using EvnoVik.Domain.Athletes;

namespace EvnoVik.Stubs;

public static class Wire
{
    /// <summary>The wire enum member of the same name: the Core's enums repeat the Domain's.</summary>
    public static T To<T>(this Enum value) where T : struct, Enum => Enum.Parse<T>(value.ToString());

    /// <summary>A person's full name, or a team's name.</summary>
    public static string FullName(this Athlete athlete) =>
        athlete.IsTeam ? athlete.FirstName : $"{athlete.FirstName} {athlete.LastName}";
}
