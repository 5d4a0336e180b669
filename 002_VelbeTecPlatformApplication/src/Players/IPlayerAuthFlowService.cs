using VelbeTec.Platform.Domain.Players;

namespace VelbeTec.Platform.Application.Players;

/// <summary>
/// Two styles of sign-in: a redirect flow (a start, then a callback or a browser return) and
/// one-shot native token checks.
/// </summary>
public interface IPlayerAuthFlowService
{
    // POST /v1/auth/{provider}/start — builds the provider's authorize URL from the resolved project's configuration
    Task<PlayerOAuthStartResponse> StartAsync(string providerId, string projectId, string publicKey, PlayerOAuthStartRequest req, CancellationToken ct);
    // POST /v1/auth/{provider}/callback — exchanges the code server-side (provider tokens are never returned),
    // then signs the player in
    Task<PlayerSignInResponse> CompleteAsync(string providerId, PlayerOAuthCallbackRequest req, string? ip, CancellationToken ct);
    // GET /v1/auth/{provider}/callback — the provider's own redirect leg for redirect-based providers
    Task<PlayerBrowserSignInResult> CompleteFromBrowserAsync(string providerId, string? code, string? state, string? error, string? ip, CancellationToken ct);
    // the Steam browser return leg, given the raw return query
    Task<PlayerBrowserSignInResult> CompleteSteamReturnAsync(IReadOnlyDictionary<string, string> query, string? ip, CancellationToken ct);
    // validates a claim ticket; null when missing, expired or mismatched
    Task<PlayerOAuthClaimTicket?> VerifyClaimAsync(string providerId, PlayerOAuthClaimRequest req, CancellationToken ct);
    // native SDK token verification
    Task<PlayerSignInResponse> VerifyAppleNativeAsync(string projectId, string publicKey, AppleNativeVerifyRequest req, CancellationToken ct);
    /// <summary>
    /// Native checks take a project id and public key, not a provider id, and unlike CompleteAsync
    /// they take no ip.
    /// </summary>
    Task<PlayerSignInResponse> VerifyFacebookLimitedAsync(string projectId, string publicKey, FacebookLimitedLoginRequest req, CancellationToken ct);
    Task<PlayerSignInResponse> VerifyGoogleNativeAsync(string projectId, string publicKey, GoogleNativeVerifyRequest req, CancellationToken ct);
    Task<PlayerSignInResponse> VerifyEpicNativeAsync(string projectId, string publicKey, EpicNativeVerifyRequest req, CancellationToken ct);
    Task<PlayerSignInResponse> VerifySteamNativeAsync(string projectId, string publicKey, SteamNativeVerifyRequest req, CancellationToken ct);
    // the providers available to a project's public key
    Task<PlayerAuthProvidersProbeDto> ResolveProvidersAsync(string projectId, string publicKey, CancellationToken ct);
    // verifies a provider token in the given mode (with the per-request nonce where required)
    Task<VerifiedProviderIdentity> VerifyProviderTokenAsync(string projectId, string publicKey, string providerId, string providerToken, string? mode, string? nonce, CancellationToken ct);
}
