namespace VelbeTec.Platform.Application.Players;

// reasons a live runtime connection is closed
public enum WsCloseReason
{
    /// <summary>
    /// Members have no explicit values, so each number follows its position. Inserting a member
    /// shifts every later one.
    /// </summary>
    SessionRevoked, SessionMerged, Banned, EnvMismatch, ExpiredNoRefresh, CredentialRevoked, ServiceRestart, ScopeDeactivated, AuthorityUnavailable
}

// tears down live player-authenticated runtime connections when their authority vanishes
public interface IRuntimeConnectionCloser
{
    // close every connection authed by this session
    Task CloseSessionAsync(string sessionId, WsCloseReason reason, CancellationToken ct = default);
    // close every connection authed by this player
    Task ClosePlayerAsync(string playerId, WsCloseReason reason, CancellationToken ct = default);
    // close every runtime connection authed through this key
    Task CloseKeyAsync(string keyId, WsCloseReason reason, CancellationToken ct = default);
    // close every connection in a scope (project+env)
    Task CloseScopeAsync(string projectId, string env, WsCloseReason reason, CancellationToken ct = default);
    // close every connection everywhere
    Task CloseAllAsync(WsCloseReason reason, CancellationToken ct = default);
}
