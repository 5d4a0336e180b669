namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Which claimed room an identity-bearing self-report may release.
/// <para>
/// A room-process self-report — boot or self-destruct — names the room the SDK believes it serves.
/// An in-process game instantiate issues that name on the game process's behalf, so a wrong name
/// clears a claimed room. Each launch records the room it was issued, so the report takes the name
/// from the launch identity it attaches to — verified at the call site —
/// and the boot agent rejects a mismatch. Panic still decodes the room, and a wrong name there vetoes as
/// a fact about the claimed room.
/// </para>
/// </summary>
public static class LaunchReleaseRule
{
    /// <summary>
    /// The order of the checks matters. A report with no instance id releases whatever the names
    /// are, before they are looked at. Examples: ("a", "A", "p1") gives false, and (null, "x",
    /// "p1") gives true.
    /// </summary>
    public static bool ShouldRelease(string? expectedRoomName, string? registeredRoomName,
        string? registeringInstanceId)
    {
        // No process identity on the report, the degenerate case: two rooms against one claimed
        // process, so release if either name passes.
        if (string.IsNullOrEmpty(registeringInstanceId))
            return true;

        // This process was issued no per-room name — a `DeploymentId.NewBytes` launch for a pooled
        // game process, whose name it issues itself — so there is nothing issued to compare; the
        // per-launch ProcessId bond holds the room.
        if (string.IsNullOrEmpty(expectedRoomName))
            return true;

        // Ordinal and case-sensitive. A null or different reported name against a non-empty
        // expected one never releases.
        return string.Equals(expectedRoomName, registeredRoomName, StringComparison.Ordinal);
    }
}
