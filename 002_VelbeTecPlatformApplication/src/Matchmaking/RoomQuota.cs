using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// The shared room-quota enforcement the writer and the claim BOTH use, so the two
/// registration paths can't drift apart.
/// <para/>
/// <c>max_rooms</c> lives in the matchmaker config (<see cref="PlacementConfig.MaxRooms"/>), and the
/// live-row count comes from the owning registry.
/// <para/>
/// <c>max_rooms = null</c> is the quota-off sentinel: no error, no count.
/// </summary>
public static class RoomQuota
{
    /// <summary>
    /// Throws a 429 <c>room_quota_exceeded</c> <see cref="DomainException"/> when <c>max_rooms</c> is
    /// set and the count of live (not Closing) rooms already meets it. Closing rows don't count.
    /// </summary>
    /// <param name="refused">The clause for the error line: what this start would have created.</param>
    public static async Task EnsureBelowMaxRoomsAsync(
        IRoomRegistry rooms, RoomScope scope, int? maxRooms, string refused, CancellationToken ct)
    {
        // A null ceiling skips even the registry read. A ceiling of 0 refuses every start, since
        // live >= 0 always holds.
        if (maxRooms is not { } ceiling) return; // quota off

        // Closing rows are excluded, including ones held by an unverified close. With max_rooms 5,
        // 4 live and 3 Closing rooms pass; 5 live rooms are refused.
        var live = (await rooms.ListAsync(scope, ct)).Count(r => !r.Closing);
        if (live >= ceiling)
            throw new DomainException(429, "room_quota_exceeded", "Room quota exceeded",
                $"This function already has {live} live rooms of its {ceiling} ceiling " +
                $"(room configuration max_rooms); {refused}.");
    }
}
