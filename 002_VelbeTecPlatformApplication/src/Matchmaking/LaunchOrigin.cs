namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Where a game-server launch came from: a player's request, the matchmaking wait loop, or the
/// server itself. Metrics tag it as <c>player</c>, <c>wait_loop</c> or <c>server</c>.
/// </summary>
public enum LaunchOrigin
{
    Player,
    WaitLoop,
    Server,
}
