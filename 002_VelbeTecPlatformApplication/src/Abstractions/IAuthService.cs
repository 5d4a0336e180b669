/*
 * Declares the contract for authentication and organization access: session lookup and org
 * switching, OAuth sign-in with refresh, reissue and logout, CLI sessions from an API key token,
 * studio and project onboarding, MCP OAuth flows, member management, ownership transfer, and the
 * caller's own organization list and invitations.
 */
using VelbeTec.Platform.Application.Auth;
using VelbeTec.Platform.Application.Organization;

namespace VelbeTec.Platform.Application.Abstractions;

public interface IAuthService
{
    Task<AuthSessionDto> GetSessionAsync(string orgId, CancellationToken ct);
    Task<SwitchOrgResponseDto> SwitchActiveOrgAsync(string orgId, CancellationToken ct);

    // OAuth / SSO
    Task<OAuthStartResponseDto> StartOAuthAsync(string provider, string redirectUri, CancellationToken ct);
    Task<OAuthCallbackResponseDto> CompleteOAuthAsync(string provider, OAuthCallbackRequest req, CancellationToken ct);
    /// <summary>
    /// RefreshAsync receives the refresh token as an argument, while LogoutAsync and
    /// ReissueAccessTokenAsync take none, so they act on state that is not passed in.
    /// </summary>
    Task<TokenPairDto> RefreshAsync(string refreshToken, CancellationToken ct);
    Task LogoutAsync(CancellationToken ct);
    Task<ReissuedTokenDto> ReissueAccessTokenAsync(CancellationToken ct);

    // CLI
    Task<CliSessionDto> IssueCliSessionAsync(string apiKeyToken, CancellationToken ct);

    // Onboarding
    Task<StudioOnboardingResponseDto> OnboardStudioAsync(StudioOnboardingRequest req, CancellationToken ct);
    /// <summary>
    /// Studio onboarding takes no orgId, while project onboarding is scoped to a given orgId.
    /// </summary>
    Task<ProjectOnboardingResponseDto> OnboardProjectAsync(string orgId, ProjectOnboardingRequest req, CancellationToken ct);

    // MCP OAuth
    Task<McpOAuthStartResponseDto> StartMcpOAuthAsync(string provider, McpOAuthStartRequest req, CancellationToken ct);
    Task<McpOAuthCallbackResponseDto> CompleteMcpOAuthAsync(string provider, McpOAuthCallbackRequest req, CancellationToken ct);

    // MCP server OAuth
    Task<string> StartMcpAuthorizeAsync(string provider, McpAuthorizeQuery query, CancellationToken ct);
    /// <summary>
    /// code, state and error are all nullable, and this call and StartMcpAuthorizeAsync return a
    /// bare string rather than a DTO.
    /// </summary>
    Task<string> CompleteMcpCallbackAsync(string provider, string? code, string? state, string? error, CancellationToken ct);
    Task<McpTokenResponseDto> CompleteMcpTokenAsync(string provider, McpTokenRequest req, CancellationToken ct);

    // Members
    Task<MemberDto> InviteMemberAsync(string orgId, InviteMemberRequest req, CancellationToken ct);
    /// <summary>
    /// q is nullable, so members can be listed without a query.
    /// </summary>
    Task<MemberListDto> ListMembersAsync(string orgId, string? q, CancellationToken ct);
    Task<MemberDto> GetMemberAsync(string orgId, string memberId, CancellationToken ct);
    Task RemoveMemberAsync(string orgId, string memberId, CancellationToken ct);
    Task<MemberDto> UpdateMemberAccessAsync(string orgId, string memberId, MemberAccessUpdateRequest req, CancellationToken ct);

    // Ownership transfer
    Task<OwnershipTransferDto> GetOwnershipTransferAsync(string orgId, CancellationToken ct);
    /// <summary>
    /// Offer, accept and decline return the resulting OwnershipTransferDto; cancel returns nothing.
    /// </summary>
    Task<OwnershipTransferDto> OfferOwnershipAsync(string orgId, TransferOwnershipRequest req, CancellationToken ct);
    Task CancelOwnershipTransferAsync(string orgId, CancellationToken ct);
    Task<OwnershipTransferDto> AcceptOwnershipAsync(string orgId, CancellationToken ct);
    Task<OwnershipTransferDto> DeclineOwnershipAsync(string orgId, CancellationToken ct);

    // Org switcher
    Task<MyOrganizationListDto> ListMyOrganizationsAsync(CancellationToken ct);
    /// <summary>
    /// Invitations are keyed by invitationId rather than orgId; accepting returns a
    /// MyOrganizationDto and declining returns nothing.
    /// </summary>
    Task<MyOrganizationDto> AcceptMyInvitationAsync(string invitationId, CancellationToken ct);
    Task DeclineMyInvitationAsync(string invitationId, CancellationToken ct);
}
