namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Local admission-hint cache, split out of the supervisor's instance registry. Drives
/// <c>CreateRoom</c>'s affinity preference (DESIGN.md §16.2); gateway-local, so an empty cache after
/// gateway restart only means one extra searching round-trip — outcomes are unchanged.
/// </summary>
/// <remarks>
/// Name-reuse guard: a <c>(scope, player, room)</c> row left behind by a generation purge or a
/// project/env delete is purged / filtered by the backend scope-delete and reaper primitives — a
/// re-creation under the same name then can't trick <see cref="GetAsync"/> into <c>HintMatched</c>.
/// </remarks>
public interface IPlayerRoomAffinityStore
{
    /// <summary>
    /// Stamp one <c>(scope, player, room)</c> affinity hint. Swallows transient store failure: a
    /// missed write only costs one cold create on the next request.
    /// </summary>
    Task RecordAsync(RoomScope scope, string playerId, string roomName, DateTimeOffset now, CancellationToken ct);

    /// <summary>The exact non-expired hint for <c>(scope, player)</c>, or <c>null</c>.</summary>
    Task<PlayerRoomAffinity?> GetAsync(RoomScope scope, string playerId, CancellationToken ct);

    /// <summary>Drop the <c>(scope, player)</c> hint; true iff it existed.</summary>
    Task<bool> RemoveAsync(RoomScope scope, string playerId, CancellationToken ct);

    /// <summary>Drop every hint pointing at <paramref name="roomName"/> within <paramref name="scope"/>.</summary>
    Task<int> RemoveForRoomAsync(RoomScope scope, string roomName, CancellationToken ct);

    /// <summary>Purges every <c>expires_at</c> row strictly older than <paramref name="cutoff"/>.</summary>
    Task<int> RemoveStaleAsync(DateTimeOffset cutoff, CancellationToken ct);

    /// <summary>Drop every hint stored under <c>(projectId, env)</c> — full env delete.</summary>
    Task<int> RemoveForEnvAsync(string projectId, string env, CancellationToken ct);

    /// <summary>Total affinity-hint row count — kept so the scope-removal path can surface a precise number in its audit log without changing the operator-facing wire shape (<c>ScopeClearCounts.AffinityHintsCleared</c> stays <c>0</c>; see DESIGN.md §16.30.4).</summary>
    Task<int> CountAsync(CancellationToken ct);
}
