using VelbeTec.Platform.Domain.Auth;

namespace VelbeTec.Platform.Application.Account;

/// <summary>
/// Exact, <b>unscoped</b> (deliberately NOT project/org/env-scoped) document
/// access backing <see cref="AccountService"/>'s cross-cutting operator reads
/// and writes — user profile, session, connected-provider, browse, and
/// account-deletion.
/// </summary>
public interface IOperatorAccountStore
{
    /// <summary>
    /// Returns null when no user document has this id. Like every read in this store, it applies no
    /// org, project or env filter.
    /// </summary>
    Task<User?> GetUserAsync(string userId, CancellationToken ct);

    /// <summary>
    /// The oldest user document by creation time — the singleton "dev user"
    /// identity. Returns <c>null</c> only when no user document exists at all.
    /// </summary>
    Task<User?> GetOldestUserAsync(CancellationToken ct);

    /// <summary>
    /// Persists <paramref name="user"/>'s whole document, replacing any
    /// existing one.
    /// </summary>
    Task UpdateUserAsync(User user, CancellationToken ct);

    /// <summary>
    /// The single session document whose <c>_id</c> is <paramref name="sessionId"/>
    /// and which is still ACTIVE (not already revoked and not yet expired).
    /// Returns <c>null</c> when no such session exists OR when it is already
    /// revoked/expired.
    /// </summary>
    Task<Session?> GetActiveSessionAsync(string sessionId, CancellationToken ct);

    /// <summary>
    /// The single session document whose <c>_id</c> is <paramref name="sessionId"/>
    /// AND whose <c>user_id</c> is also <paramref name="userId"/>, AND which is
    /// still active (not revoked, not expired). Returns <c>null</c> when no such
    /// session exists for <i>this</i> user — either the session id is unknown or
    /// it belongs to someone else entirely.
    /// </summary>
    Task<Session?> GetActiveSessionForUserAsync(string sessionId, string userId, CancellationToken ct);

    /// <summary>
    /// Every one of <paramref name="userId"/>'s sessions that is STILL ACTIVE
    /// relative to <paramref name="now"/>.
    /// </summary>
    Task<IReadOnlyList<Session>> ListActiveSessionsAsync(string userId, DateTime now, CancellationToken ct);

    /// <summary>
    /// Every one of <paramref name="userId"/>'s ACTIVE sessions EXCEPT
    /// the one whose id is <paramref name="exceptSessionId"/>.
    /// </summary>
    Task<IReadOnlyList<Session>> ListOtherActiveSessionsAsync(string userId, string exceptSessionId, CancellationToken ct);

    /// <summary>
    /// Conclude (mark revoked) each session whose <c>_id</c> is in
    /// <paramref name="sessionIds"/>. Sessions that are already concluded
    /// simply match nothing here and are quietly skipped (not an error, and
    /// not counted).
    /// </summary>
    /// <returns>
    /// The number of session documents actually concluded by THIS call.
    /// </returns>
    Task<int> RevokeSessionsAsync(IReadOnlyCollection<string> sessionIds, DateTime now, CancellationToken ct);

    /// <summary>
    /// Every currently-revoked session (within its original TTL window) and
    /// that session's stored creation time.
    /// </summary>
    Task<IReadOnlyList<(string SessionId, DateTime CreatedAt)>> ListRevokedSessionsAsync(DateTime now, CancellationToken ct);

    /// <summary>
    /// The provider names a user has linked.
    /// </summary>
    Task<IReadOnlyList<string>> ListProviderNamesAsync(string userId, CancellationToken ct);

    /// <summary>
    /// Removes every link this user has for <paramref name="provider"/>
    /// and returns the number of rows deleted.
    /// </summary>
    Task<int> RemoveProvidersAsync(string userId, string provider, CancellationToken ct);

    /// <summary>
    /// The single existing user whose <c>users.email</c> equals
    /// <paramref name="email"/> EXACTLY, or <c>null</c> if no user holds it.
    /// This is NOT scoped by org/project/env.
    /// </summary>
    Task<User?> FindUserByEmailAsync(string email, CancellationToken ct);

    /// <summary>
    /// Inserts <paramref name="user"/>'s whole initial document.
    /// </summary>
    Task AddUserAsync(User user, CancellationToken ct);

    /// <summary>
    /// Counts every user document with no org, project or env filter. A count of zero is exactly
    /// the case in which GetOldestUserAsync returns null, since both look at the same unscoped set
    /// of user documents.
    /// </summary>
    Task<int> CountUsersAsync(CancellationToken ct);

    /// <summary>
    /// Every user document whose <c>_id</c> is in
    /// <paramref name="userIds"/>.
    /// </summary>
    Task<IReadOnlyList<User>> ListByIdsAsync(IReadOnlyCollection<string> userIds, CancellationToken ct);

    /// <summary>
    /// The user-provider document for (<paramref name="provider"/>,
    /// <paramref name="providerUserId"/>), or null when this identity has
    /// never been linked.
    /// </summary>
    Task<UserProvider?> FindProviderLinkAsync(string provider, string providerUserId, CancellationToken ct);

    /// <summary>
    /// Inserts a provider link.
    /// </summary>
    Task AddProviderLinkAsync(UserProvider link, CancellationToken ct);

    /// <summary>
    /// A single session document by id regardless of owner or active state.
    /// </summary>
    Task<Session?> FindSessionAsync(string sessionId, CancellationToken ct);

    /// <summary>
    /// Inserts <paramref name="session"/> and <paramref name="refresh"/> together.
    /// </summary>
    Task AddSessionAsync(Session session, RefreshToken refresh, CancellationToken ct);

    /// <summary>
    /// Sets <paramref name="sessionId"/>'s active org to <paramref name="orgId"/>.
    /// Returns <c>false</c> when no session document matched; <c>true</c> otherwise.
    /// </summary>
    Task<bool> SetActiveOrgAsync(string sessionId, string orgId, CancellationToken ct);

    /// <summary>
    /// The refresh-token document whose <c>token_hash</c> is
    /// <paramref name="tokenHash"/>, in any state.
    /// </summary>
    Task<RefreshToken?> FindRefreshTokenByHashAsync(string tokenHash, CancellationToken ct);

    /// <summary>
    /// Rotates a refresh-token family: inserts <paramref name="replacement"/>
    /// and <paramref name="session"/>, and revokes <paramref name="current"/>.
    /// </summary>
    Task RotateRefreshTokenAsync(RefreshToken current, Session session, RefreshToken replacement, CancellationToken ct);

    /// <summary>
    /// Takes the whole User document rather than an id, so the caller must load the user first and
    /// pass the document it wants written.
    /// </summary>
    Task ApplyPendingDeleteAsync(User user, CancellationToken ct);

    /// <summary>
    /// Works by id, unlike ApplyPendingDeleteAsync, and reports through its bool whether the commit
    /// took effect, so callers must check the result. Both now and purgeAt come from the caller, so
    /// the store reads no clock of its own for them.
    /// </summary>
    Task<bool> CommitUserDeleteAsync(string userId, DateTime now, DateTime purgeAt, CancellationToken ct);
}
