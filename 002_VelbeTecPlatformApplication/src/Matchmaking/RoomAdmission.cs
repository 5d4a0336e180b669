namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Who may enter a room, as a single predicate shared by every join surface: a closing room admits
/// nobody, an open room admits everyone, and a room that is not open admits only its members.
/// </summary>
public static class RoomAdmission
{
    /// <summary>
    /// Whether the room is entered or named on this call. An absent room never fails an admission check.
    /// </summary>
    public static bool Admits(RoomEntry? room, bool callerIsMember)
        => room is null || !room.Closing && (room.Open || callerIsMember);
}
