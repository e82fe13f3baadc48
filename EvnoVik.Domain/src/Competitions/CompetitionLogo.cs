/*
 * Holds one competition's logo picture as raw bytes with its content type. The public constructor
 * runs the same checks as Replace, so a logo built through it carries a JPEG or PNG type and at
 * least one byte.
 */
using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Competitions;

/// <summary>
/// A picture for the head of the protocol and the PDF form (yrti tulemuste
/// vormistamise juhis 10.1.7).
/// </summary>
public sealed class CompetitionLogo : Entity
{
    public Guid CompetitionId { get; private set; }
    public string ContentType { get; private set; } = string.Empty;
    public byte[] Data { get; private set; } = Array.Empty<byte>();

    public void Replace(string contentType, byte[] data)
    {
        if (contentType != "image/jpeg" && contentType != "image/png")
            throw new DomainException("The logo is a JPEG or a PNG picture.");
        // Rejects both an empty array and anything over 1,000,000 bytes; exactly 1,000,000 bytes
        // passes.
        if (data.Length is 0 or > 1_000_000)
            throw new DomainException("The logo file is at most 1 MB.");
        ContentType = contentType;
        Data = data;
    }

    private CompetitionLogo() { }

    public CompetitionLogo(Guid id, Guid competitionId, string contentType, byte[] data)
    {
        Id = id;
        CompetitionId = competitionId;
        Replace(contentType, data);
    }
}
