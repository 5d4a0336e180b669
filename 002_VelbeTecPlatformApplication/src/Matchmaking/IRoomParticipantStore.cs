namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// The room roster store: which players hold a seat in which room, and the connection each seat
/// is bound to.
/// </summary>
public interface IRoomParticipantStore
{
    /// <summary>The player's seat in the room, or null when they hold none.</summary>
    Task<RoomParticipant?> GetAsync(RoomScope scope, string roomName, string playerId, CancellationToken ct);

    /// <summary>The names of every room in the scope where the player holds a seat.</summary>
    Task<IReadOnlyList<string>> ListRoomNamesForPlayerAsync(RoomScope scope, string playerId, CancellationToken ct);

    /// <summary>Every seat of one room.</summary>
    Task<IReadOnlyList<RoomParticipant>> ListForRoomAsync(RoomScope scope, string roomName, CancellationToken ct);

    /// <summary>An operator removes the player from the room; false when the player was not in it.</summary>
    Task<bool> RemoveByOperatorAsync(RoomScope scope, string roomName, string playerId, DateTimeOffset at, CancellationToken ct);

    /// <summary>Drop every seat of the room. Returns the count removed.</summary>
    Task<int> RemoveForRoomAsync(RoomScope scope, string roomName, CancellationToken ct);

    /// <summary>
    /// Bind an unbound seat to the connection; false when the seat is gone or already bound.
    /// </summary>
    Task<bool> TryClaimConnectionAsync(RoomScope scope, string roomName, string playerId, string connectionId, CancellationToken ct);
}
