using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Athletes;

/// <summary>
/// The person - a person can take part in several competitions. Name, sex and
/// nationality do not depend on the competition; the bib does, so it lives on
/// the competition's entry.
/// </summary>
public sealed class Athlete : Entity
{
    public string FirstName { get; private set; } = string.Empty;
    public string LastName { get; private set; } = string.Empty;
    public Sex Sex { get; private set; }
    public DateOnly? DateOfBirth { get; private set; }

    /// <summary>ISO 3166-1 alpha-2, for example <c>EE</c>.</summary>
    public string? Nationality { get; private set; }

    /// <summary>
    /// The OpenTrack identifier of the athlete.
    /// </summary>
    public string? OpenTrackId { get; private set; }

    /// <summary>
    /// A team rather than a person - a line of a relay or a mixed event.
    /// </summary>
    public bool IsTeam { get; private set; }

    /// <summary>
    /// Which club the athlete has on its card.
    /// </summary>
    public Guid? ClubId { get; private set; }

    /// <summary>Whether the operator chose the club by hand.</summary>
    public bool ClubIsManual { get; private set; }

    /// <summary>
    /// The para-athletics sport class, normalised - null for anyone else.
    /// </summary>
    public string? SportClass { get; private set; }

    private Athlete() { }

    /// <summary>
    /// Names are trimmed. Nationality, date of birth, club and sport class stay unset.
    /// </summary>
    public Athlete(Guid id, string firstName, string lastName, Sex sex)
    {
        if (string.IsNullOrWhiteSpace(firstName))
            throw new DomainException("First name is required.");
        if (string.IsNullOrWhiteSpace(lastName))
            throw new DomainException("Last name is required.");

        Id = id;
        FirstName = firstName.Trim();
        LastName = lastName.Trim();
        Sex = sex;
    }

    /// <summary>
    /// A team named with a name rather than a person's first and last name.
    /// </summary>
    public static Athlete Team(Guid id, string name, Sex sex)
    {
        if (string.IsNullOrWhiteSpace(name))
            throw new DomainException("The team needs a name.");
        // The "-" only passes the constructor's last-name check. The initializer then empties
        // LastName.
        return new Athlete(id, name, "-", sex) { FirstName = name.Trim(), LastName = string.Empty, IsTeam = true };
    }

    /// <summary>
    /// MarkAsPerson gives no last name, so a team made by Team keeps an empty LastName.
    /// </summary>
    public void MarkAsTeam() => IsTeam = true;
    public void MarkAsPerson() => IsTeam = false;

    /// <summary>
    /// Nationality is replaced as well. Blank clears it, and "ee" is stored as "EE".
    /// </summary>
    public void Update(string firstName, string lastName, Sex sex, string? nationality)
    {
        if (string.IsNullOrWhiteSpace(firstName))
            throw new DomainException("First name is required.");
        if (string.IsNullOrWhiteSpace(lastName))
            throw new DomainException("Last name is required.");

        FirstName = firstName.Trim();
        LastName = lastName.Trim();
        Sex = sex;
        Nationality = string.IsNullOrWhiteSpace(nationality) ? null : nationality.Trim().ToUpperInvariant();
    }

    public void SetDateOfBirth(DateOnly? dateOfBirth)
    {
        // The limit is today's date in UTC. In a zone ahead of UTC, a birth dated the local today
        // is refused until UTC midnight. Null clears the date.
        if (dateOfBirth is { } given && given > DateOnly.FromDateTime(DateTime.UtcNow))
            throw new DomainException("Date of birth cannot be in the future.");
        DateOfBirth = dateOfBirth;
    }

    /// <summary>
    /// Null clears the club. The manual flag defaults to false, so leaving it out marks the club as
    /// not chosen by hand.
    /// </summary>
    public void SetClub(Guid? clubId, bool manual = false)
    {
        ClubId = clubId;
        ClubIsManual = manual;
    }

    public void SetSportClass(string? sportClass) => SportClass = ParaClasses.Normalize(sportClass);

    /// <summary>
    /// Blank clears the identifier.
    /// </summary>
    public void SetOpenTrackId(string? openTrackId) =>
        OpenTrackId = string.IsNullOrWhiteSpace(openTrackId) ? null : openTrackId.Trim();
}

/// <summary>
/// A person's picture - a JPEG or PNG file of at most 1 MB, kept in the
/// database.
/// </summary>
public sealed class AthletePhoto : Entity
{
    public Guid AthleteId { get; private set; }

    public string ContentType { get; private set; } = string.Empty;

    public byte[] Data { get; private set; } = Array.Empty<byte>();

    private AthletePhoto() { }

    public AthletePhoto(Guid id, Guid athleteId, string contentType, byte[] data)
    {
        Id = id;
        AthleteId = athleteId;
        Replace(contentType, data);
    }

    /// <summary>
    /// Only these two exact, lower-case content types pass, and only the type is checked, not the
    /// bytes. The size is 1 to 1,000,000 bytes, so an empty file or a 1,048,576-byte file is
    /// refused.
    /// </summary>
    public void Replace(string contentType, byte[] data)
    {
        if (contentType is not ("image/jpeg" or "image/png"))
            throw new DomainException("The picture is a JPEG or a PNG file.");
        if (data.Length is < 1 or > 1_000_000)
            throw new DomainException("The picture file is at most 1 MB.");

        ContentType = contentType;
        // The caller's array is kept as it is, so changing it afterwards changes the photo.
        Data = data;
    }
}
