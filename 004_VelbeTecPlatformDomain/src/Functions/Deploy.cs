using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Functions;

/// <summary>One shipped bundle of a project into an env, with its build
/// state and the functions it deployed or failed to deploy.</summary>
public class Deploy : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Sha { get; set; } = string.Empty;
    /// <summary>
    /// Stored separately from Sha, so both must be set together when a deploy is recorded.
    /// </summary>
    public string ShortSha { get; set; } = string.Empty;
    public string Branch { get; set; } = "main";
    public string Env { get; set; } = "prod";
    /// <summary>
    /// Status is the rollout state and BuildStatus the build state; a new deploy starts as queued
    /// build but live status.
    /// </summary>
    public string Status { get; set; } = "live";
    public string BuildStatus { get; set; } = "queued";
    public string? BuildError { get; set; }
    public string DeployedBy { get; set; } = string.Empty;
    public string CommitMessage { get; set; } = string.Empty;
    public DateTime StartedAt { get; set; }
    public DateTime? FinishedAt { get; set; }
    /// <summary>
    /// Null until FinishedAt is set.
    /// </summary>
    public double? DurationS { get; set; }
    public int? InFlightRequests { get; set; }
    /// <summary>
    /// A function appears in at most one of these two lists for a given deploy.
    /// </summary>
    public List<string> FunctionsDeployed { get; set; } = new();
    public List<string> FunctionsFailed { get; set; } = new();
}
