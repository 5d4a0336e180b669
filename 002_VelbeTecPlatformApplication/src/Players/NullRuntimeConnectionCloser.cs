/*
 * Implements IRuntimeConnectionCloser as a no-op: each close method returns an already completed
 * task and ignores its arguments and token, so awaiting callers continue at once.
 */
namespace VelbeTec.Platform.Application.Players;

public sealed class NullRuntimeConnectionCloser : IRuntimeConnectionCloser
{
    public Task CloseSessionAsync(string sessionId, WsCloseReason reason, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task ClosePlayerAsync(string playerId, WsCloseReason reason, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task CloseKeyAsync(string keyId, WsCloseReason reason, CancellationToken ct = default)
        => Task.CompletedTask;

    /// <summary>
    /// Scope is picked by a project id and env pair, yet like the rest nothing is closed.
    /// </summary>
    public Task CloseScopeAsync(string projectId, string env, WsCloseReason reason, CancellationToken ct = default)
        => Task.CompletedTask;

    public Task CloseAllAsync(WsCloseReason reason, CancellationToken ct = default)
        => Task.CompletedTask;
}
