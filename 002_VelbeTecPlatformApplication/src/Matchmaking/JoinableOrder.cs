namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Which joinable rooms survive the take cap of <see cref="IRoomRegistry.ListJoinableAsync"/>.
/// </summary>
public enum JoinableOrder
{
    /// <summary>Most-filled rooms first.</summary>
    FillFirst,

    /// <summary>Least-filled rooms first.</summary>
    Even,
}
