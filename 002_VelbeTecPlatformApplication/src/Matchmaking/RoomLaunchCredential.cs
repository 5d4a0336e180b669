namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// The credential a launched room process uses to call the game API for the rest of its life:
/// the launch record's id and the env-scoped deployment token minted for that launch.
/// The token stays valid until the env is undeployed (<c>RevokeDeploymentTokenAsync</c> stamps its
/// <c>Invalidated</c> markers); the launch record gives the orchestrator the means to ask for it.
/// </summary>
public sealed record RoomLaunchCredential(string DeploymentId, string DeploymentToken, string? ImageRef = null);
