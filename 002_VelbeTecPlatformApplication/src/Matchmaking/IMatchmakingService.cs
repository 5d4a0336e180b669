using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Matchmaking.Placement;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Scoped members take a RoomScope. The session, instance and launch listings take a project, an
/// environment and, where named, a function slug. The two default-bodied members let
/// implementations that track no connections or launches omit them.
/// </summary>
public interface IMatchmakingService
{
    /// <summary>
    /// callerIsServer separates a server's own request from a player's. Omitted trailing arguments
    /// mean no lobby state, a zero wait, a zero search age and no room name.
    /// </summary>
    Task<MatchResolution> FindMatchAsync(RoomScope scope, string playerId, bool callerIsServer, string matchmakerName, CancellationToken ct,
        string? lobbyStateJson = null, int waitMs = 0, int searchAgeMs = 0, string? roomName = null);
    /// <summary>
    /// The cursor is null for the first page. limit bounds the items returned in one page.
    /// </summary>
    Task<Page<RoomBrowseItem>> BrowseRoomsAsync(RoomScope scope, RoomBrowseFilter filter, string? cursor,
        int limit, CancellationToken ct);
    Task<UpsertRoomOutcome> UpsertRoomAsync(RoomScope scope, UpsertRoomRequest req, CancellationToken ct);
    Task CloseRoomAsync(RoomScope scope, string roomName, CancellationToken ct);
    /// <summary>
    /// The token is checked together with the player id. expectedRoomName is optional.
    /// </summary>
    Task<ConsumeReservationResult> ConsumeReservationAsync(RoomScope scope, string token, string playerId,
        string? expectedRoomName, CancellationToken ct);
    Task<IReadOnlyList<RoomListItem>> ListRoomsAsync(RoomScope scope, CancellationToken ct);

    /// <summary>
    /// Every active session of one environment, for the project-scoped session search
    /// (matchmaking-runtime/spec.md, session-search.md) — one query across all of the
    /// environment's functions.
    /// </summary>
    Task<IReadOnlyList<SessionListItem>> ListSessionsForEnvAsync(string projectId, string env,
        string? functionSlug, CancellationToken ct);
    /// <summary>
    /// Participants are listed for one named room within the scope.
    /// </summary>
    Task<IReadOnlyList<RoomParticipant>> ListParticipantsAsync(RoomScope scope, string roomName,
        CancellationToken ct);

    /// <summary>
    /// The server processes currently connected to this function's Session Events channel —
    /// volatile runtime state, never persisted (matchmaking-runtime/spec.md, session-events.md).
    /// Default: an empty roster (decorators that do not track connections).
    /// </summary>
    Task<IReadOnlyList<ConnectedInstanceItem>> ListConnectedInstancesAsync(string projectId, string env,
        string functionSlug, CancellationToken ct)
        => Task.FromResult<IReadOnlyList<ConnectedInstanceItem>>(Array.Empty<ConnectedInstanceItem>());

    /// <summary>
    /// The launch-history surface: every pending or completed launch attempt for this function,
    /// with its origin, reason and orchestrator deployment id. Default: none (decorators that
    /// keep no record).
    /// </summary>
    Task<IReadOnlyList<LaunchItem>> ListLaunchesAsync(string projectId, string env,
        string functionSlug, CancellationToken ct)
        => Task.FromResult<IReadOnlyList<LaunchItem>>(Array.Empty<LaunchItem>());
}

/// <summary>
/// A live game-server process on a function's Session Events channel
/// (matchmaking-runtime/spec.md). <paramref name="IsLauncher" /> marks the plugin's one
/// extra profileless launcher session per connected environment — that path's readiness
/// signal — never a process able to host a game room.
/// </summary>
public sealed record ConnectedGameServerInstance(string InstanceId,
    DateTimeOffset ConnectedAt, DateTimeOffset LastRespondedAt, bool IsLauncher = false);

/// <summary>
/// One connected server process as listed on the operator surface: when it connected, when it
/// last responded, how many rooms it holds, its region, its kind and the machine it runs on.
/// </summary>
public sealed record ConnectedInstanceItem(string InstanceId, DateTimeOffset ConnectedAt,
    DateTimeOffset LastRespondedAt, int RoomCount, string? Region, string Kind = "server",
    string? MachineId = null);
