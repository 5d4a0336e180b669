namespace VelbeTec.Platform.Application.Auth;

// Console-driven browser handoff that mints an MCP token:
// the console has a session and asks for an authorize URL the MCP
// client opens in the browser; the user signs in, the browser
// receives a PKCE `code`, and the client exchanges that code +
// verifier for an `oat_mcp_*`.
//
// `redirect_uri` here is *optional*: typically the console passes
// `http://127.0.0.1:<port>/callback` for a desktop MCP client.
public sealed class McpOAuthStartRequest
{
    public string CodeChallenge { get; init; } = string.Empty;
    /// <summary>
    /// Leaving the method out means S256, so the challenge is expected to be the base64url SHA-256
    /// of the verifier.
    /// </summary>
    public string CodeChallengeMethod { get; init; } = "S256";
    public string? RedirectUri { get; init; }
    public string? State { get; init; }
}

public sealed record McpOAuthStartResponseDto(string AuthorizeUrl, string State);

// The MCP client exchanges `(code, code_verifier)` against
// `/api/v1/auth/mcp/callback` for an access + refresh pair.
public sealed class McpOAuthCallbackRequest
{
    public string Code { get; init; } = string.Empty;
    public string State { get; init; } = string.Empty;
    /// <summary>
    /// Under S256, the base64url SHA-256 of this verifier has to equal the CodeChallenge sent when
    /// the flow started.
    /// </summary>
    public string CodeVerifier { get; init; } = string.Empty;
    public string? RedirectUri { get; init; }
}

public sealed record McpOAuthCallbackResponseDto(TokenPairDto Tokens, AuthSessionDto Session);

// Refresh on an MCP-issued access+refresh pair.
public sealed record McpRefreshRequest(string RefreshToken);

// RFC 6749 §4.1 + RFC 7636 — the MCP client opens this URL in the
// user's browser to start the OAuth 2.1 PKCE flow.
public sealed class McpAuthorizeQuery
{
    /// <summary>
    /// Every field is nullable, so absent query parameters arrive as null and each one needs its
    /// own check.
    /// </summary>
    public string? ResponseType { get; init; }
    public string? ClientId { get; init; }
    public string? RedirectUri { get; init; }
    public string? CodeChallenge { get; init; }
    public string? CodeChallengeMethod { get; init; }
    public string? State { get; init; }
    public string? Scope { get; init; }
    public string? Resource { get; init; }
}

// RFC 6749 §4.1.3 + §4.1.4: Token exchange endpoint. The MCP client
// trades the authorization code + PKCE verifier for its access+refresh
// pair.
public sealed class McpTokenRequest
{
    /// <summary>
    /// One shape serves both grants: authorization_code uses Code, CodeVerifier and RedirectUri,
    /// while refresh_token uses RefreshToken.
    /// </summary>
    public string? GrantType { get; init; }
    public string? Code { get; init; }
    public string? CodeVerifier { get; init; }
    public string? RedirectUri { get; init; }
    public string? ClientId { get; init; }
    public string? RefreshToken { get; init; }
}
