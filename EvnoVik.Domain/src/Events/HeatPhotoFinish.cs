using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Events;

/// <summary>
/// The photo-finish picture saved beside a heat's result. One per heat; saving a new one replaces
/// it. A JPEG or a PNG, at most four megabytes.
/// </summary>
public sealed class HeatPhotoFinish : Entity
{
    /// <summary>
    /// Four million bytes, decimal, not 4 MiB.
    /// </summary>
    public const int MaxBytes = 4_000_000;

    public Guid HeatId { get; private set; }
    public string ContentType { get; private set; } = string.Empty;
    public byte[] Data { get; private set; } = [];
    public DateTimeOffset SavedAt { get; private set; }

    private HeatPhotoFinish() { }

    public HeatPhotoFinish(Guid id, Guid heatId, string contentType, byte[] data, DateTimeOffset now)
    {
        Id = id;
        HeatId = heatId;
        Replace(contentType, data, now);
    }

    /// <summary>Save a new picture over the one kept for these results.</summary>
    public void Replace(string contentType, byte[] data, DateTimeOffset now)
    {
        // Exact, case-sensitive match: "image/JPEG" or "image/jpg" is rejected. The bytes are not
        // checked against the type here; ContentTypeOf does that.
        if (contentType != "image/jpeg" && contentType != "image/png")
        {
            throw new DomainException("The picture is a JPEG or a PNG file.");
        }

        // An empty picture is rejected as well as one over the limit.
        if (data.Length == 0 || data.Length > MaxBytes)
        {
            throw new DomainException("The photo finish picture is at most 4 MB.");
        }

        ContentType = contentType;
        Data = data;
        SavedAt = now;
    }

    /// <summary>
    /// The type of the image the bytes are, read from their signature — JPEG or PNG — or null for
    /// anything else, so a file is never mistaken for a picture.
    /// </summary>
    public static string? ContentTypeOf(ReadOnlySpan<byte> data)
    {
        // JPEG is tested first and needs only its three-byte start.
        if (data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF)
        {
            return "image/jpeg";
        }

        // PNG needs the full eight-byte signature; shorter input gives null.
        return data.Length >= 8
               && data[..8].SequenceEqual<byte>([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A])
            ? "image/png"
            : null;
    }
}
