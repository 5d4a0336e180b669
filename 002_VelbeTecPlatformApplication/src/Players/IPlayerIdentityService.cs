/*
 * Handles player login, linking, unlinking and merging. Login, link and merge are resolved from a
 * public key and an optional calling player id, and each also takes device and ip details.
 */
namespace VelbeTec.Platform.Application.Players;

public interface IPlayerIdentityService
{
    Task<PlayerAuthResult> LoginAsync(string publicKey, string? callerPlayerId, PlayerLoginRequest req, string? device, string? ip, CancellationToken ct);
    Task<PlayerAuthResult> LinkAsync(string publicKey, string? callerPlayerId, PlayerLinkRequest req, string? device, string? ip, CancellationToken ct);
    /// <summary>
    /// Unlink names its target player directly instead of using a public key. It takes an
    /// adminOverride flag, and an operatorScope that defaults to null.
    /// </summary>
    Task UnlinkAsync(string targetPlayerId, string provider, bool adminOverride, string? actorId, string? ip, CancellationToken ct, OperatorScope? operatorScope = null);
    /// <summary>
    /// Merge returns session tokens, not a PlayerAuthResult.
    /// </summary>
    Task<PlayerSessionTokens> MergeAsync(string publicKey, string? callerPlayerId, PlayerMergeRequest req, string? device, string? ip, CancellationToken ct);
}
