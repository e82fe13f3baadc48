using EvnoVik.Domain.Common;

namespace EvnoVik.Domain.Competitions;

/// <summary>
/// What the prints repeat at the top and at the bottom of every page - the name
/// of the organiser and of the stadium, the date, the page numbers.
///
/// There is one row, and it does not belong to any competition.
///
/// <para>The footer keeps placeholders - they are replaced when the page is
/// made, because the date of printing and the page number are only known then:</para>
/// <list type="bullet">
///   <item><c>{printed}</c> - the date and the time the page was made</item>
///   <item><c>{page}</c> - the page number</item>
///   <item><c>{pages}</c> - the number of pages</item>
/// </list>
/// </summary>
public sealed class PrintSettings : Entity
{
    public const string DefaultFooterLeft = "8Lanes Pro - {printed}";
    public const string DefaultFooterRight = "{page} / {pages}";

    /// <summary>The organiser, and the place.</summary>
    public string? Header { get; private set; }

    public string FooterLeft { get; private set; } = DefaultFooterLeft;
    public string FooterRight { get; private set; } = DefaultFooterRight;

    private PrintSettings() { }

    public PrintSettings(Guid id) => Id = id;

    /// <summary>
    /// Blank text clears a field. The header becomes null, but a footer becomes an empty string, so
    /// a cleared footer prints nothing rather than going back to the default.
    /// </summary>
    public void Set(string? header, string? footerLeft, string? footerRight)
    {
        Header = CheckText(header, 300, "header");
        FooterLeft = CheckText(footerLeft, 300, "footer") ?? string.Empty;
        // The right footer takes at most 100 characters and the left one 300.
        FooterRight = CheckText(footerRight, 100, "footer") ?? string.Empty;
    }

    /// <summary>
    /// The fixed id of the single row.
    /// </summary>
    public static readonly Guid TheId = new("5e771d6c-0000-4000-8000-000000000001");

    /// <summary>
    /// Null or whitespace gives null. The length is checked after trimming, so "  abc  " counts as
    /// 3 characters.
    /// </summary>
    internal static string? CheckText(string? text, int max, string what)
    {
        var value = string.IsNullOrWhiteSpace(text) ? null : text.Trim();
        if (value is not null && value.Length > max)
            throw new DomainException($"The {what} is at most {max} characters.");
        return value;
    }
}
