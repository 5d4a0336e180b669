/*
 * Declares player administration: listing and lookup, moderation including bulk actions, sessions,
 * owned records and profile assembly, provider unlinking, merges, device bans, event and
 * auth-attempt history, and link-conflict resolution. Moderation and identity-changing calls take
 * an operatorId string, while reads and session revocation do not. EventsAsync is scoped by
 * project only. AuthAttemptsAsync and the link-conflict members accept a null env, and the
 * link-conflict members also accept a null playerId.
 */
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Players;

namespace VelbeTec.Platform.Application.Abstractions;

public interface IPlayersService
{
    /// <summary>
    /// Returns a PlayerList rather than the Page&lt;T&gt; used by the other paged members.
    /// </summary>
    Task<PlayerList> ListAsync(string projectId, string env, PlayersFilter f, CancellationToken ct);
    Task<PlayerDto> GetAsync(string projectId, string env, string playerId, CancellationToken ct);
    Task<RuntimePlayerDto> GetRuntimeAsync(string projectId, string env, string playerId, CancellationToken ct);
    /// <summary>
    /// RemoveAsync returns nothing, while suspend, restore, ban and unban each return a PlayerDto.
    /// </summary>
    Task RemoveAsync(string projectId, string env, string playerId, string operatorId, CancellationToken ct);
    Task<PlayerDto> SuspendAsync(string projectId, string env, string playerId, ModerationRequest req, string operatorId, CancellationToken ct);
    Task<PlayerDto> RestoreAsync(string projectId, string env, string playerId, string operatorId, CancellationToken ct);
    Task<PlayerDto> BanAsync(string projectId, string env, string playerId, ModerationRequest req, string operatorId, CancellationToken ct);
    Task<PlayerDto> UnbanAsync(string projectId, string env, string playerId, UnbanRequest req, string operatorId, CancellationToken ct);
    /// <summary>
    /// Bulk calls take one BulkPlayerRequest and report through a BulkResultDto instead of
    /// per-player DTOs.
    /// </summary>
    Task<BulkResultDto> BulkSuspendAsync(string projectId, string env, BulkPlayerRequest req, string operatorId, CancellationToken ct);
    Task<BulkResultDto> BulkRemoveAsync(string projectId, string env, BulkPlayerRequest req, string operatorId, CancellationToken ct);

    Task<IReadOnlyList<PlayerSessionDto>> ListSessionsAsync(string projectId, string env, string playerId, CancellationToken ct);
    Task<IReadOnlyList<PlayerOwnedRecordsSummaryDto>> GetOwnedRecordsAsync(string projectId, string env, string playerId, CancellationToken ct);
    /// <summary>
    /// entityId and cursor are optional and follow the token. The result is a list, not a Page,
    /// even though a cursor is accepted.
    /// </summary>
    Task<IReadOnlyList<PlayerOwnedProfileEntityDto>> AssembleProfileAsync(string projectId, string env, string playerId, CancellationToken ct, string? entityId = null, string? cursor = null);
    Task RevokeSessionAsync(string projectId, string env, string playerId, string sessionId, CancellationToken ct);
    Task RevokeAllSessionsAsync(string projectId, string env, string playerId, CancellationToken ct);
    Task UnlinkProviderAsync(string projectId, string env, string playerId, string provider, string operatorId, CancellationToken ct);
    /// <summary>
    /// Takes the primary and the absorbed player ids and returns one PlayerDto.
    /// </summary>
    Task<PlayerDto> MergeAsync(string projectId, string env, string primaryPlayerId, string absorbedPlayerId, string operatorId, CancellationToken ct);
    /// <summary>
    /// fingerprintHash may be null.
    /// </summary>
    Task<PlayerDto> ManualRebindAsync(string projectId, string env, string playerId, string? fingerprintHash, string operatorId, CancellationToken ct);
    Task<IReadOnlyList<DeviceBanDto>> ListDeviceBansAsync(string projectId, string env, string playerId, bool includeLifted, CancellationToken ct);
    /// <summary>
    /// Lifting one ban by deviceBanId returns a list of DeviceBanDto rather than a single ban. The
    /// reason argument is nullable.
    /// </summary>
    Task<IReadOnlyList<DeviceBanDto>> LiftDeviceBanAsync(string projectId, string env, string playerId, string deviceBanId, string? reason, string operatorId, CancellationToken ct);
    Task<Page<PlayerEventDto>> EventsAsync(string projectId, PlayerEventsFilter f, CancellationToken ct);
    Task<Page<AuthAttemptDto>> AuthAttemptsAsync(string projectId, string? env, AuthAttemptsFilter f, CancellationToken ct);

    Task<Page<PlayerLinkConflictDto>> ListLinkConflictsAsync(string projectId, string? env, string? playerId, PlayerLinkConflictsFilter f, CancellationToken ct);
    /// <summary>
    /// Resolves one conflict by conflictId, using a request and an operatorId. As in the listing
    /// call, env and playerId are nullable.
    /// </summary>
    Task<PlayerLinkConflictDto> ResolveLinkConflictAsync(string projectId, string? env, string? playerId, string conflictId, PlayerLinkConflictResolveRequest req, string operatorId, CancellationToken ct);
}
