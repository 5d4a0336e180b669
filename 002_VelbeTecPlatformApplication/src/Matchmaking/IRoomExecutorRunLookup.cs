using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Port the mutation barrier uses to resolve the room-executor run id for one slug+env
/// without taking a dependency on the function-executor adapter layer. Implemented by the
/// host as a thin in-memory adapter that enumerates the room-executor supervisor's
/// ConcurrentDictionary.
/// </summary>
public interface IRoomExecutorRunLookup
{
    /// <summary>
    /// Null means no room-executor run exists for this slug and env. The local-development lookup's
    /// summary states it is consulted only after such a check finds no run, so call this first.
    /// </summary>
    Task<string?> ResolveAsync(string projectId, string env, string functionSlug, CancellationToken ct);
}

/// <summary>
/// Port the mutation barrier uses to answer whether claimed local-development sessions count as
/// <b>byte-aware trials</b> through the
/// same pre-swap byte-census barrier as a room load-test. Evaluated ONLY after a matching
/// trial has proven there is no room-executor byte-trial run, so process execution and
/// discretionary compatibility skips never query this store. Implemented by an adapter over
/// shared domain-owned trial wiring registered by each
/// local worker run mode. Competing launch changes remain process-local while different stores are
/// not fenced by one another.
/// </summary>
public interface IRoomLocalDevelopmentLookup
{
    /// <summary>
    /// Takes only project and env, no function slug. The answer applies to the whole env, not to
    /// one function.
    /// </summary>
    Task<bool> IsLocalDevelopmentAsync(string projectId, string env, CancellationToken ct);
}

/// <summary>
/// Supervisor action — DESIGN.md §16.6.5. Ask the room's connected instance (resolved by the
/// gateway's live-instance registry for (project, env, function_slug)) to remove one
/// participant. Gateway logs every call (admin auth + scope + outcome) for operator accountability — the local development path tightens gateway-side room admin
/// without changing the game server's
/// primitive shape.
/// </summary>
public interface IRoomOperatorActions
{
    Task<ParticipantRemovalResult> RemoveParticipantAsync(RoomScope scope, string roomName, string playerId, OperatorRef actor, CancellationToken ct);
    Task<OperatorRoomCloseResult> CloseRoomAsync(RoomScope scope, string roomName, OperatorRef actor, CancellationToken ct);
}
