using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Functions;

/// <summary>
/// Declared hosting mode of a project bundle:
/// <c>multi-room</c> = one shared pool serving every room;
/// <c>process-per-room</c> = one process group per room.
/// An absent mode falls back to <see cref="Default"/> = multi-room.
/// </summary>
public static class HostingModes
{
    public const string MultiRoom = "multi-room";
    public const string ProcessPerRoom = "process-per-room";

    /// <summary>Fallback for an absent mode.</summary>
    public const string Default = MultiRoom;

    /// <summary>Every recognized discriminator.</summary>
    public static readonly IReadOnlyList<string> All =
        [MultiRoom, ProcessPerRoom];

    /// <summary>
    /// Unlike Effective, rejects unrecognized values, so validation must call this separately.
    /// </summary>
    public static bool IsKnown(string? value) =>
        value is MultiRoom or ProcessPerRoom;

    /// <summary>
    /// The hosting mode applied for a declared value: the declared mode
    /// verbatim when present, otherwise <see cref="Default"/> (multi-room).
    /// </summary>
    public static string Effective(string? declared) =>
        !string.IsNullOrWhiteSpace(declared) ? declared : Default;

    /// <summary>True when the effective hosting mode is process-per-room.</summary>
    public static bool IsProcessPerRoom(string? declared) =>
        Effective(declared) == ProcessPerRoom;
}
