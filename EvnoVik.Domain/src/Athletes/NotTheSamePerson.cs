using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Athletes;

/// <summary>
/// A pair of athletes who are declared to be two different people though their data makes them look
/// like one (two athletes sharing a birthday, and so on). It carries only the two athletes' ids,
/// always kept in one canonical order so the pair is found whichever way it is asked for.
/// </summary>
public sealed class NotTheSamePerson : Entity
{
    /// <summary>The lower of the two athletes' ids — the pair's canonical order.</summary>
    public Guid FirstAthleteId { get; private set; }

    /// <summary>The higher of the two athletes' ids.</summary>
    public Guid SecondAthleteId { get; private set; }

    private NotTheSamePerson() { }

    /// <summary>The manager has declared the two apart.</summary>
    public NotTheSamePerson(Guid id, Guid one, Guid other)
    {
        // A pair of one athlete with themself is refused, so every stored pair has two distinct
        // ids.
        if (one == other)
        {
            throw new DomainException("An athlete is the same person as himself.");
        }

        // This must order the ids exactly as Key does; otherwise a stored pair is not found when
        // looked up through Key.
        Id = id;
        (FirstAthleteId, SecondAthleteId) = one.CompareTo(other) < 0 ? (one, other) : (other, one);
    }

    /// <summary>The pair in its canonical order — the order the rows are stored and looked up in.</summary>
    public static (Guid First, Guid Second) Key(Guid one, Guid other) =>
        one.CompareTo(other) < 0 ? (one, other) : (other, one);
}
