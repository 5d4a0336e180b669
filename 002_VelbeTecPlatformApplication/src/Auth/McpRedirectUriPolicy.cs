namespace VelbeTec.Platform.Application.Auth;

/// <summary>
/// Platform policy on which redirect URIs may be registered and used (parent spec §5 threat #13).
/// Claude.ai's HTTPS callback or an HTTP loopback literal only — never any other scheme shape. Absolute URIs only.
/// </summary>
public static class McpRedirectUriPolicy
{
    /// <summary>
    /// Loopback hosts pass with any port and path, since a native app picks its listening port at
    /// run time.
    /// </summary>
    public static bool IsAllowed(string? uri)
    {
        if (string.IsNullOrWhiteSpace(uri))
        {
            return false;
        }

        if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsed))
        {
            return false;
        }

        // Claude.ai's own callback is the one Origin this gateway URL MUST be acceptable to (decision 16).
        if (parsed.Scheme == Uri.UriSchemeHttps && parsed.Host == "claude.ai"
            && parsed.AbsolutePath == "/api/mcp/auth_callback")
        {
            // The path must match exactly, so a trailing slash or different casing is refused.
            return true;
        }

        // Loopback HTTP callbacks, which are permitted by RFC 8252 for native apps.
        return parsed.Scheme == Uri.UriSchemeHttp
               && (parsed.Host is "127.0.0.1" or "localhost" or "[::1]" or "::1");
    }
}
