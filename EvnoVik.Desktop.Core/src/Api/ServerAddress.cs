using EvnoVik.Desktop.Core.Localization;

namespace EvnoVik.Desktop.Core.Api;

/// <summary>
/// Normalizes the server address typed by the operator. Without a scheme the URI constructor
/// throws its own English exception, which bypassed localization — parse it here and report
/// the refusal in the operator's language instead.
/// </summary>
public static class ServerAddress
{
    /// <summary>Parses a base address for the API and realtime hub.</summary>
    /// <exception cref="InvalidOperationException">The address is not an absolute http(s) URI.</exception>
    public static Uri Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)
            || !Uri.TryCreate(text.Trim().TrimEnd('/') + "/", UriKind.Absolute, out var uri)
            || uri.Scheme is not ("http" or "https"))
        {
            // Text without a scheme, such as host:5000, fails here instead of reaching the Uri
            // constructor.
            throw new InvalidOperationException(Loc.T("Enter the server address as https://host (for example https://results.example.org)."));
        }

        // A LAN or public address over plain http would ship the password, the session token
        // and every timing result in the clear. Plain http stays allowed for loopback only,
        // which also keeps plain protocol-builder unit tests valid.
        if (uri.Scheme == "http" && !uri.IsLoopback)
        {
            throw new InvalidOperationException(Loc.T("This address would send the password and results unprotected over the network. ")
                + Loc.T("Use https:// (plain http is only allowed for localhost)."));
        }

        // Always absolute and ending in a slash.
        return uri;
    }
}
