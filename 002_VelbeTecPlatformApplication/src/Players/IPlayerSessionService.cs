using VelbeTec.Platform.Domain.Players;

namespace VelbeTec.Platform.Application.Players;

/// <summary>
/// Issues, refreshes and revokes player sessions, and applies and lifts device bans.
/// </summary>
public interface IPlayerSessionService
{
    Task<PlayerSessionTokens> IssueForPlayerAsync(string playerId, string? device, string? ip, CancellationToken ct);
    // same, for an already-resolved player
    Task<PlayerSessionTokens> IssueForPlayerAsync(Player player, string? device, string? ip, CancellationToken ct);
    /// <summary>
    /// An anonymous session is bound to a client token and a device fingerprint. displayName may be
    /// null.
    /// </summary>
    Task<PlayerSessionTokens> IssueAnonymousAsync(string clientToken, PlayerFingerprint fingerprint, string? displayName, string? device, string? ip, CancellationToken ct);
    // the device ban check on the sign-in path
    Task<string> CheckDeviceBanAsync(string projectId, string? env, PlayerFingerprint fingerprint, string? ip, string? userAgent, CancellationToken ct);
    // records one auth attempt in the env-scoped attempt log
    Task LogAuthAttemptAsync(string projectId, string? env, string result, string? reason, string? provider, PlayerFingerprint fingerprint, string? playerId, string? ip, string? userAgent, CancellationToken ct);
    // resolve a client token → (playerId, sessionId); null when unknown or expired
    Task<(string PlayerId, string SessionId)?> TryResolveClientAsync(string? clientToken, CancellationToken ct);
    // ban a device and revoke the sessions it carried
    Task BanDeviceAsync(string projectId, string? env, string? fingerprintHash, string originatingPlayerId, string? ip, string? reason, string? actorId, CancellationToken ct);
    // stamps the ban and revokes sessions on the banned fingerprint; returns the banned fingerprint hash, or null when no ban was applied
    Task<string> ApplyDeviceBanAsync(string projectId, string? env, string? fingerprintHash, string originatingPlayerId, string? ip, string? reason, string? actorId, CancellationToken ct);
    /// <summary>
    /// Revokes a fingerprint's sessions without recording a ban. ApplyDeviceBanAsync does both.
    /// </summary>
    Task RevokeDeviceSessionsAsync(string projectId, string? env, string? fingerprintHash, CancellationToken ct);
    // lifts device bans selected by originating player and/or ban id, recording the lifting user
    Task<DeviceBanLiftResult> LiftDeviceBansAsync(string projectId, string? env, string? originatingPlayerId, string? deviceBanId, string actorUserId, CancellationToken ct);
    /// <summary>
    /// Needs both the client token and the refresh token. Sign-out below takes the same pair.
    /// </summary>
    Task<PlayerSessionTokens> RefreshAsync(string clientToken, string refreshToken, CancellationToken ct);
    Task SignOutAsync(string clientToken, string refreshToken, CancellationToken ct);
    /// <summary>
    /// The expiry may be null. The store's ListRevokedSessionsAsync reports revoked sessions
    /// together with their ExpiresAt.
    /// </summary>
    Task RevokeSessionCredentialAsync(string sessionId, DateTime? sessionExpiresAtUtc, CancellationToken ct);
    /// <summary>
    /// Revokes a batch of one player's sessions. reason is a WsCloseReason, the same type used to
    /// close live runtime connections.
    /// </summary>
    Task RevokeAllSessionCredentialsAsync(string playerId, IReadOnlyList<(string SessionId, DateTime? ExpiresAtUtc)> sessions, WsCloseReason reason, CancellationToken ct);
    /// <summary>
    /// This form returns session tokens. MergeAsOperatorAsync takes an operator id and no device,
    /// and returns a Player instead.
    /// </summary>
    Task<PlayerSessionTokens> MergeAsync(string primaryPlayerId, string absorbedPlayerId, string? device, string? ip, CancellationToken ct);
    Task<Player> MergeAsOperatorAsync(string primaryPlayerId, string absorbedPlayerId, string operatorId, string? ip, CancellationToken ct);
}
