namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>Launches one game-server process for an orchestrator request.</summary>
public interface IGameServerOrchestrator
{
    /// <summary>
    /// Takes a prebuilt request, while IGameServerLaunchService takes the scope, origin, player and
    /// region directly.
    /// </summary>
    Task<OrchestratorLaunchResult> LaunchAsync(OrchestratorLaunchRequest request, CancellationToken ct);
}

/// <summary>Launches a game server for a matchmaking scope in a region.</summary>
public interface IGameServerLaunchService
{
    /// <summary>
    /// playerId is optional, so a launch need not be tied to a requesting player.
    /// </summary>
    Task<OrchestratorLaunchResult> LaunchAsync(RoomScope scope, LaunchOrigin origin, string? playerId, string region, CancellationToken ct);
}
