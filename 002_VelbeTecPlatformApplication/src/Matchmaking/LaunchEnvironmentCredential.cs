namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// The credential every launched room function-app process is handed at boot, and that an
/// already-running shared machine is reconfigured with on reuse — the one the game SDK runs
/// with: the environment's API url and a deployment token scoped to that process's launch.
/// A shared machine outlives one process, so the token must not be baked in at provision:
/// revoking a launch's token (the SDK's own room cleanup) would persist for the machine's life
/// and starve every game process it later hosts. What does not change process to process is the
/// identity the env pair loads from — one API url, application and registry content shared by all
/// game processes on a machine — so that pair alone is one value.
/// </summary>
public sealed record LaunchEnvironmentCredential(string ApiUrl, string DeploymentToken);
