using VelbeTec.Platform.Domain.Players;

namespace VelbeTec.Platform.Application.Players;

/// <summary>
/// Persistence for the player domain. Most calls are scoped by (projectId, env), but sessions,
/// refresh-token revokes and removals, and player ids alone are not.
/// </summary>
public interface IPlayerAccountStore
{
    /// <summary>
    /// This lookup is env-scoped. FindPlayerByIdAsync below skips the env, so use this one when the
    /// caller's env must match.
    /// </summary>
    Task<Player> FindPlayerAsync(string projectId, string env, string playerId, CancellationToken ct);
    // player by id alone, without an env scope
    Task<Player> FindPlayerByIdAsync(string playerId, CancellationToken ct);
    // batch resolution of players by id
    Task<IReadOnlyList<Player>> FindPlayersByIdsAsync(IReadOnlyCollection<string> playerIds, CancellationToken ct);
    // operator filters: q substring (id/provider:subject/display name — never fingerprint), kind, the fingerprint hash,
    // mergedInto, status, provider, lastSeen
    Task<IReadOnlyList<Player>> ListPlayersAsync(string projectId, string env, string q, string kind, string fingerprintHash, string mergedInto, string status, string provider, string lastSeen, int skip, int take, CancellationToken ct);
    /// <summary>
    /// Takes the same filters as ListPlayersAsync, without skip/take. Pass identical values, or the
    /// total will not match the pages.
    /// </summary>
    Task<long> CountPlayersAsync(string projectId, string env, string q, string kind, string fingerprintHash, string mergedInto, string status, string provider, string lastSeen, CancellationToken ct);
    Task AddPlayerAsync(Player player, CancellationToken ct);
    Task<bool> UpdatePlayerAsync(Player player, CancellationToken ct);
    // prune candidates: anonymous players inactive since before inactiveBefore
    Task<IReadOnlyList<Player>> ListPrunableAnonymousPlayersAsync(string projectId, string env, DateTime inactiveBefore, int skip, int take, CancellationToken ct);
    /// <summary>
    /// Pass the same inactiveBefore as in ListPrunableAnonymousPlayersAsync, or the count and the
    /// pages disagree.
    /// </summary>
    Task<long> CountPrunableAnonymousPlayersAsync(string projectId, string env, DateTime inactiveBefore, CancellationToken ct);
    Task<bool> RemovePlayerAsync(string projectId, string env, string playerId, CancellationToken ct);

    /// <summary>
    /// Sessions are found by id alone, with no project or env check.
    /// </summary>
    Task<PlayerSession> FindSessionByIdAsync(string sessionId, CancellationToken ct);
    Task AddSessionAsync(PlayerSession session, CancellationToken ct);
    /// <summary>
    /// This writes the whole document. The sliding-window touch goes through
    /// TryTouchActiveSessionAsync instead.
    /// </summary>
    Task<bool> UpdateSessionAsync(PlayerSession session, CancellationToken ct);
    // the sliding-window touch as one conditional update of an active session; returns whether the session was updated
    Task<bool> TryTouchActiveSessionAsync(string sessionId, DateTime lastActiveAt, DateTime expiresAt, CancellationToken ct);

    /// <summary>
    /// Lists only active sessions, on one fingerprint hash within one (project, env).
    /// </summary>
    Task<IReadOnlyList<string>> ListActiveSessionIdsByFingerprintAsync(string projectId, string env, string fingerprintHash, CancellationToken ct);
    // the distinct fingerprint hashes that have carried a given player's sessions
    Task<IReadOnlyList<string>> ListPlayerFingerprintsAsync(string projectId, string env, string playerId, CancellationToken ct);
    // all of a player's sessions in a project, as persisted documents
    Task<IReadOnlyList<PlayerSession>> ListSessionsOfPlayerAsync(string projectId, string playerId, CancellationToken ct);
    // hard-remove every session a player holds in a project, returning how many were removed
    Task<int> RemoveSessionsOfPlayerAsync(string projectId, string playerId, CancellationToken ct);
    // (sessionId, ExpiresAt) for every session whose access was revoked
    Task<IReadOnlyList<(string SessionId, DateTime ExpiresAt)>> ListRevokedSessionsAsync(DateTime now, CancellationToken ct);

    /// <summary>
    /// Keyed by the token's hash, so a raw presented token must be hashed before lookup.
    /// </summary>
    Task<PlayerRefreshToken> FindRefreshTokenAsync(string projectId, string env, string tokenHash, CancellationToken ct);
    // atomic revoke claim: flips Revoked false→true (stamping `now`) for a live token and reports whether this caller won
    Task<bool> TryRevokeRefreshTokenAsync(string tokenId, DateTime now, CancellationToken ct);
    Task AddRefreshTokenAsync(PlayerRefreshToken token, CancellationToken ct);
    // revoke the whole chain sharing a root SessionId
    Task<int> RevokeRefreshTokenFamilyAsync(string sessionId, DateTime now, CancellationToken ct);
    /// <summary>
    /// Spans the whole project, not one env. RevokeRefreshTokenFamilyAsync narrows this to one
    /// session's chain.
    /// </summary>
    Task<int> RevokeRefreshTokensOfPlayerAsync(string projectId, string playerId, DateTime now, CancellationToken ct);
    // hard-remove every refresh token a player holds in a project
    Task<int> RemoveRefreshTokensOfPlayerAsync(string projectId, string playerId, CancellationToken ct);

    /// <summary>
    /// Matches one provider subject within a single (project, env).
    /// </summary>
    Task<PlayerExternalIdentity> FindExternalIdentityAsync(string projectId, string env, string provider, string subject, CancellationToken ct);
    Task<IReadOnlyList<PlayerExternalIdentity>> ListExternalIdentitiesOfPlayerAsync(string projectId, string env, string playerId, CancellationToken ct);
    Task AddExternalIdentityAsync(PlayerExternalIdentity identity, CancellationToken ct);
    Task<bool> UpdateExternalIdentityAsync(PlayerExternalIdentity identity, CancellationToken ct);
    /// <summary>
    /// Returns how many identities matched and were removed. Zero means none.
    /// </summary>
    Task<int> RemoveExternalIdentitiesAsync(string projectId, string env, string playerId, string provider, CancellationToken ct);

    // ban roster
    Task<bool> IsDeviceBannedAsync(string projectId, string env, string fingerprintHash, CancellationToken ct);
    /// <summary>
    /// IsDeviceBannedAsync gives only yes or no. This returns the ban itself, for reading or
    /// passing to UpdateDeviceBanAsync.
    /// </summary>
    Task<DeviceBan> FindDeviceBanAsync(string projectId, string env, string fingerprintHash, CancellationToken ct);
    Task AddDeviceBanAsync(DeviceBan ban, CancellationToken ct);
    Task<bool> UpdateDeviceBanAsync(DeviceBan ban, CancellationToken ct);
    // bans by originating player, or one ban by its id; activeOnly filters to active bans
    Task<IReadOnlyList<DeviceBan>> ListDeviceBansOfPlayerAsync(string projectId, string env, string originatingPlayerId, string deviceBanId, bool activeOnly, CancellationToken ct);

    // link conflicts
    Task<PlayerLinkConflict> FindLinkConflictAsync(string projectId, string env, string conflictId, CancellationToken ct);
    /// <summary>
    /// Matches on provider, subject and both player ids together.
    /// </summary>
    Task<PlayerLinkConflict> FindLinkConflictByPairAsync(string projectId, string env, string provider, string subject, string playerId, string otherPlayerId, CancellationToken ct);
    Task AddLinkConflictAsync(PlayerLinkConflict conflict, CancellationToken ct);
    Task<bool> UpdateLinkConflictAsync(PlayerLinkConflict conflict, CancellationToken ct);
    Task<IReadOnlyList<PlayerLinkConflict>> ListLinkConflictsAsync(string projectId, string env, string playerId, string provider, bool? resolved, int skip, int take, CancellationToken ct);
    // every unresolved conflict touching a player (either side)
    Task<IReadOnlyList<PlayerLinkConflict>> ListUnresolvedLinkConflictsOfPlayerAsync(string projectId, string env, string playerId, string provider, CancellationToken ct);

    // identity audit events
    Task AddPlayerEventsAsync(IReadOnlyCollection<PlayerEvent> events, CancellationToken ct);
    // player history
    Task<IReadOnlyList<PlayerEvent>> ListPlayerEventsAsync(string projectId, string target, DateTime? since, DateTime? until, int skip, int take, CancellationToken ct);

    // env teardown — hard-remove every player-domain document for a (project, env), returning the count
    Task<int> DeleteEnvAsync(string projectId, string env, CancellationToken ct);

    // auth-attempt log; the list filters by player, result, fingerprintHash, env and a since/until window
    Task AddAuthAttemptLogAsync(AuthAttemptLog log, CancellationToken ct);
    /// <summary>
    /// env is the only nullable filter here. projectId is required.
    /// </summary>
    Task<IReadOnlyList<AuthAttemptLog>> ListAuthAttemptLogsAsync(string projectId, string? env, string playerId, string result, string fingerprintHash, DateTime? since, DateTime? until, int skip, int take, CancellationToken ct);
}
