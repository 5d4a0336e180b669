namespace VelbeTec.Platform.Application.Auth;

// ── OAuth start / callback ──────────────────────────────────────

/// <summary>Response body for the OAuth start: the authorization URL to send the user to and its state value.</summary>
public sealed record OAuthStartResponseDto(string AuthorizeUrl, string State);

/// <summary>OAuth callback request: the code/state received from the provider + the original redirect.</summary>
public sealed class OAuthCallbackRequest
{
    /// <summary>
    /// A body without this field binds to an empty string rather than null, so a missing
    /// authorization code has to be rejected as empty, not as null.
    /// </summary>
    public string Code { get; init; } = string.Empty;
    /// <summary>
    /// This field is meant to echo the State returned by the OAuth start response. As with Code, an
    /// absent field binds to an empty string rather than null.
    /// </summary>
    public string State { get; init; } = string.Empty;
    /// <summary>Must exactly match the redirect_uri used in the initial authorize.</summary>
    public string? RedirectUri { get; init; }
}

/// <summary>OAuth callback result.</summary>
public sealed record OAuthCallbackResponseDto(
    TokenPairDto Tokens,
    AuthSessionDto Session);

// ── token refresh ──────────────────────────────────────────────────

/// <summary>Request to reissue an access token with a refresh token.</summary>
public sealed record RefreshRequest(string RefreshToken);

// ── studio onboarding (OnboardStudio) ─────────────────────────

/// <summary>Studio onboarding request: the name and slug of the studio Organization.</summary>
public sealed record StudioOnboardingRequest(
    string Name,
    string Slug);

/// <summary>Result of onboarding: the studio Organization session info + access token.</summary>
public sealed record StudioOnboardingResponseDto(
    AuthSessionDto Session,
    string AccessToken,
    int ExpiresIn,
    string TokenType = "Bearer");

// ── organization switch ───────────────────────────────────────────

/// <summary>Organization switch request.</summary>
public sealed record SwitchOrgRequest(string OrgId);

/// <summary>Result of the organization switch: the session for that org and a re-issued access token.</summary>
public sealed record SwitchOrgResponseDto(
    AuthSessionDto Session,
    string AccessToken,
    int ExpiresIn,
    string TokenType = "Bearer");

/// <summary>Result of access-token reissue only.</summary>
public sealed record ReissuedTokenDto(
    string AccessToken,
    int ExpiresIn,
    string TokenType = "Bearer");
