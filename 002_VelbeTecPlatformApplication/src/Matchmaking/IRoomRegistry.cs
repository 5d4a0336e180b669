using System.Text.Json;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// ListAllAsync and StampRequesterAsync have default bodies that throw NotSupportedException, so an
/// implementation that does not override them fails at call time, not at compile time.
/// </summary>
public interface IRoomRegistry
{
    /// <summary>
    /// Every parameter after the cancellation token is optional and defaults to null, so callers
    /// that do not supply a field compile unchanged.
    /// </summary>
    Task<RoomUpsertResult> UpsertAsync(
        RoomScope scope,
        string roomName,
        int players,
        int capacity,
        bool open,
        DateTimeOffset? registeredAt,
        string? state,
        string? attributesJson,
        DateTimeOffset now,
        CancellationToken ct,
        string? connectJson = null,
        string? region = null,
        string? instanceId = null,
        int? rosterMismatchStreak = default,
        bool? presenceDivergence = default,
        bool? admissionPush = default,
        string? machineId = default,
        string? peerJson = default);

    Task<bool> MarkClosingAsync(RoomScope scope, string roomName, DateTimeOffset now, CancellationToken ct);

    Task<bool> RemoveAsync(RoomScope scope, string roomName, CancellationToken ct);

    Task<IReadOnlyList<RoomEntry>> ListAsync(RoomScope scope, CancellationToken ct);

    /// <summary>Every room in one deployment env (project + env), all isolates.</summary>
    Task<IReadOnlyList<RoomEntry>> ListForEnvAsync(string projectId, string env, CancellationToken ct);

    /// <summary>
    /// Null when the scope has no room of that name; the participation gate skips such a room
    /// rather than failing.
    /// </summary>
    Task<RoomEntry?> GetAsync(RoomScope scope, string roomName, CancellationToken ct);

    /// <summary>Every room in the cluster across ALL envs, all isolates. Operator-only (the
    /// cross-env view); tenant callers must use the scoped lists.</summary>
    Task<IReadOnlyList<RoomEntry>> ListAllAsync(CancellationToken ct)
        => throw new NotSupportedException(
            "This room registry does not list every room.");

    /// <summary>
    /// take caps how many rooms come back; order chooses which ones survive that cap.
    /// </summary>
    Task<IReadOnlyList<RoomEntry>> ListJoinableAsync(
        RoomScope scope,
        int take,
        JoinableOrder order,
        CancellationToken ct);

    /// <summary>
    /// Separate cutoffs let heartbeat-silent rooms and closed rooms expire on different schedules;
    /// the removed rooms are returned so callers can act on each.
    /// </summary>
    Task<IReadOnlyList<RemovedRoom>> RemoveStaleAsync(
        DateTimeOffset heartbeatCutoff,
        DateTimeOffset closedCutoff,
        CancellationToken ct);

    /// <summary>Delete every room of one deployment env (used when a deployment id retires). Returns the count removed.</summary>
    Task<int> RemoveForEnvAsync(string projectId, string env, CancellationToken ct);

    /// <summary>Total rooms across all projects/envs (metrics).</summary>
    Task<int> CountAsync(CancellationToken ct);

    /// <summary>Any room owned by <paramref name="instanceId"/> in the scope — the
    /// room-side half of the launch-ledger link (admin room drawer ← ledger row).</summary>
    Task<bool> HasRoomWithInstanceIdAsync(RoomScope scope, string instanceId, CancellationToken ct);

    /// <summary>
    /// Confirmed-not-draining alternative to the two-heartbeat rule (design 12.1): if the room has been
    /// heartbeating recently, refreshes its confirmation and reports true — the heartbeat itself is the
    /// fresh liveness signal, so the janitor holds the closing row this epoch. Expired rows are left to
    /// the sweep.
    /// </summary>
    Task<bool> HoldClosingWhileHeartbeatingAsync(RoomScope scope, string roomName, CancellationToken ct);

    /// <summary>Records which player asked for the room.</summary>
    Task<bool> StampRequesterAsync(RoomScope scope, string roomName, string requestedByPlayerId, CancellationToken ct)
        => throw new NotSupportedException(
            "This room registry does not record who asked for a room.");
}
