using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Events;

/// <summary>
/// A picture of the take-off camera (head judges of the vertical jumps and
/// pole vault — yrti avaldamise juhis 11.3.7), kept with its heat, athlete,
/// bib and attempt.
/// </summary>
public sealed class TakeoffImage : Entity
{
    public const int MaxBytes = 4_000_000;

    public Guid HeatId { get; private set; }
    public Guid? HeatAthleteId { get; private set; }
    public string Bib { get; private set; } = string.Empty;
    /// <summary>The attempt (Katsekord) this picture is of.</summary>
    public int Attempt { get; private set; }
    public string FileName { get; private set; } = string.Empty;
    public byte[] Data { get; private set; } = Array.Empty<byte>();
    public DateTimeOffset SavedAt { get; private set; }

    private TakeoffImage() { }

    public TakeoffImage(Guid id, Guid heatId, Guid? heatAthleteId, string bib,
        int attempt, string fileName, byte[] data, DateTimeOffset now)
    {
        Id = id;
        HeatId = heatId;
        HeatAthleteId = heatAthleteId;
        Bib = bib;
        Attempt = attempt;
        FileName = fileName;
        // The constructor goes through Replace, so the first picture passes the same JPEG and size
        // checks and sets SavedAt.
        Replace(data, now);
    }

    /// <summary>A JPEG picture, at most 4 MB (yrti avaldamise juhis 11.3.7).</summary>
    public void Replace(byte[] data, DateTimeOffset now)
    {
        // The type is judged from the bytes alone, never from FileName, so a renamed non-JPEG file
        // is still refused. The type is checked before the size.
        if (HeatPhotoFinish.ContentTypeOf(data) != "image/jpeg")
            throw new DomainException("The picture of the take-off camera is a JPEG file.");
        // The limit is inclusive: exactly 4,000,000 bytes is accepted. The message divides by
        // 1,000,000 to print "4 MB".
        if (data.Length > MaxBytes)
            throw new DomainException($"The picture is at most {MaxBytes / 1_000_000} MB.");
        Data = data;
        // SavedAt moves on every replacement, so it dates the latest picture, not the first one.
        SavedAt = now;
    }
}
