namespace VelbeTec.Platform.Application.Auth;

/// <summary>Token response shape per RFC 6749 §5.1 (the tokens themselves are opaque JWTs).</summary>
public sealed record McpTokenResponseDto(
    string AccessToken,
    string TokenType,
    int ExpiresIn,
    string RefreshToken,
    string Scope);

/// <summary>RFC 7591 §2 — dynamic client registration request body (all fields optional). <c>client_secret</c> is
/// deliberately NOT a field.</summary>
public sealed class McpClientRegistrationRequest
{
    /// <summary>
    /// Every field is optional under RFC 7591, so null means the client omitted it and any default
    /// is the reader's to apply.
    /// </summary>
    public string[]? RedirectUris { get; init; }
    /// <summary>
    /// No secret field exists, so a method that needs a client secret cannot be carried through
    /// here.
    /// </summary>
    public string? TokenEndpointAuthMethod { get; init; }
    public string[]? GrantTypes { get; init; }
    public string[]? ResponseTypes { get; init; }
    public string? ClientName { get; init; }
    public string? Scope { get; init; }
}

/// <summary>RFC 7591 §3.2 — dynamic client registration response body. <c>client_secret</c> is deliberately NOT
/// a field: this is a public client, the omission IS the statement (§3.2; §5 threat #41).</summary>
public sealed record McpClientRegistrationResponse(
    string ClientId,
    string[] RedirectUris,
    string TokenEndpointAuthMethod,
    string[] GrantTypes,
    string[] ResponseTypes,
    string? ClientName,
    string? Scope,
    long ClientIdIssuedAt,
    long ClientSecretExpiresAt);
