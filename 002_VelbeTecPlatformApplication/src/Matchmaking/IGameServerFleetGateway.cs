namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>The game-server instances currently connected for a project, env and function slug.</summary>
public interface IGameServerFleetGateway
{
    /// <summary>
    /// Synchronous and takes no token. The list is a snapshot that can change as soon as it is
    /// read.
    /// </summary>
    IReadOnlyList<ConnectedGameServerInstance> ListConnectedInstances(string projectId, string env, string functionSlug);
}

/// <summary>Issues the credential a launched game server receives in its environment.</summary>
public interface ILaunchCredentialIssuer
{
    /// <summary>
    /// Synchronous. The credential is bound to the scope, deployment id and room name given here.
    /// </summary>
    LaunchEnvironmentCredential Issue(RoomScope scope, string deploymentId, string roomName);
}
