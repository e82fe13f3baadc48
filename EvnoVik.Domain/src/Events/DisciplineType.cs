namespace EvnoVik.Domain.Events;

/// <summary>Field/track sub-classification of a Discipline.</summary>
public enum DisciplineType
{
    /// <summary>
    /// Track is zero, so a default DisciplineType reads as Track.
    /// </summary>
    Track,
    HorizontalJump,
    VerticalJump,
    Throw,
    Combined,
    Relay
}
