namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Which joinable rooms survive the take cap of <see cref="IRoomRegistry.ListJoinableAsync"/>.
/// </summary>
public enum JoinableOrder
{
}
