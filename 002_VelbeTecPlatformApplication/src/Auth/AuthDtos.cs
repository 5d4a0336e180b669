using System.Text;

namespace VelbeTec.Platform.Application.Auth;

/// <summary>An OAuth token pair; its printed form omits both tokens so it is safe to log.</summary>
/// <param name="AccessToken">Opaque bearer token (ADR-044).</param>
/// <param name="ExpiresIn">Access-token lifetime in seconds.</param>
/// <param name="TokenType">The token type, e.g. <c>Bearer</c>.</param>
/// <param name="RefreshToken">Opaque refresh token (ADR-058).</param>
/// <param name="IssuedAt">Time the pair was minted — lets the client test <c>Date.now() &lt; IssuedAt + (ExpiresIn − htl_skew)</c> and refresh early (ADR-058 §5.7).</param>
public sealed record TokenPairDto(
    string AccessToken,
    int ExpiresIn,
    string TokenType,
    string RefreshToken,
    DateTime IssuedAt)
{
    /// <summary>
    /// The record's generated ToString calls this method, so both tokens are masked as ***. A new
    /// positional member is not printed unless it is added here. Returning true makes ToString
    /// close with " }".
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("AccessToken = ***, ExpiresIn = ");
        builder.Append(ExpiresIn);
        builder.Append(", TokenType = ");
        builder.Append(TokenType);
        builder.Append(", RefreshToken = ***, IssuedAt = ");
        builder.Append(IssuedAt);
        return true;
    }
}

/// <summary>A Google-linked OAuth user (ADR-044): its id plus the linked identity providers.</summary>
public sealed record AuthUserDto(
    string Id,
    string? Email,
    string? Name,
    string? AvatarUrl,
    IReadOnlyList<string> Providers);

/// <summary>The organization a session is bound to — null until enrolled (ADR-044).</summary>
public sealed record AuthOrgDto(string Name, string Slug);

/// <summary>The panel session. Secrets never appear here (ADR-044).</summary>
/// <param name="OnboardedProjectSlug">The project the caller last created through the panel wizard (ADR-050). Null until they finish one.</param>
/// <param name="PendingInvitations">Organization invitations addressed to this user (ADR-056), surfaced so the panel can show "Accept invitation".</param>
public sealed record AuthSessionDto(
    string Phase,
    AuthUserDto User,
    AuthOrgDto? Org,
    string? OnboardedProjectSlug,
    Account.PreferencesDto Preferences,
    IReadOnlyList<Organization.MyOrganizationDto>? PendingInvitations = null);

/// <summary>
/// Where to send the browser after a completed OAuth consent (ADR-044 §6).
/// </summary>
public sealed class OAuthStartRequest
{
    public string RedirectUri { get; init; }
}
