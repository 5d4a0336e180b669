namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>Lifecycle of a launched game-server deployment.</summary>
public enum DeploymentState
{
    /// <summary>
    /// Values are fixed explicitly; keep them stable wherever the numbers are stored or sent.
    /// </summary>
    Launched = 0,
    Registered = 1,
    Failed = 2,
    Dead = 3,
}
