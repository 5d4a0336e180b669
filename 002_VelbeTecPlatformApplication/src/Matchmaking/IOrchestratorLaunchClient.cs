namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Typed input to an orchestrator launch. Carries the room scope (project, environment and function
/// slug), the target region and the launch token, plus optional API URL, room name and deployment
/// token overrides.
/// </summary>
public sealed record OrchestratorLaunchRequest(
    string ProjectId,
    string Env,
    string FunctionSlug,
    string Region,
    string Token,
    string? ApiUrl = null,
    string? RoomName = null,
    string? DeploymentToken = null);

/// <summary>
/// Result of a successful orchestrator launch: the deployment id, the region it runs in and an
/// optional PoP.
/// </summary>
public sealed record OrchestratorLaunchResult(
    string DeploymentId,
    string Region,
    string? Pop = null);

/// <summary>
/// Thrown by an orchestrator launch client when a launch handoff fails. Carries the kind of failure
/// and a detail that is safe to surface.
/// </summary>
public sealed class OrchestratorLaunchException : Exception
{
    public OrchestratorLaunchException(OrchestratorFailureKind kind, string? safeDetail)
        : base(safeDetail ?? kind.ToString())
    {
        Kind = kind;
        SafeDetail = safeDetail;
    }

    /// <summary>
    /// Get-only, so the failure kind can be set only during construction and stays fixed for the
    /// exception's lifetime.
    /// </summary>
    public OrchestratorFailureKind Kind { get; }
    /// <summary>
    /// May be null, so any caller that shows this detail needs its own fallback text for failures
    /// that carry none.
    /// </summary>
    public string? SafeDetail { get; }
}
