/*
 * Models a project environment: its state, deletion and purge fields, the results of copying it
 * from another env, and a copy lease. CopySkippedFunction records a function left out of a copy,
 * with a reason, and ProjectEnvSeeds holds the names dev and prod.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Organization;

public class ProjectEnv : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string State { get; set; } = "creating";
    public string? CreatedFromEnvId { get; set; }
    public DateTime? DeletedAt { get; set; }
    public DateTime? DeployRelinkedAt { get; set; }
    public DateTime? PendingCommitAfter { get; set; }
    public string? StateBeforeDelete { get; set; }
    public string? DeleteError { get; set; }
    public DateTime? PurgeAt { get; set; }
    public string? PurgeHold { get; set; }
    public string? CopyError { get; set; }
    public List<CopySkippedFunction> CopySkippedFunctions { get; set; } = new();
    public List<string> CopyUnresolvedSecretBindings { get; set; } = new();
    public string? CopyLeaseOwner { get; set; }
    public DateTime? CopyLeaseExpiresAt { get; set; }
    public bool LocalDevelopment { get; set; }
}

/// <summary>
/// IsUnlinked is true only when CreatedFromEnvId is set and DeployRelinkedAt is null, so an env
/// with no source env never counts as unlinked.
/// </summary>
public static class ProjectEnvDeployLink
{
    /// <summary>True when this env was copied from another env and has not been relinked
    /// to a deploy source since.</summary>
    public static bool IsUnlinked(ProjectEnv env) =>
        env.CreatedFromEnvId is not null && env.DeployRelinkedAt is null;
}

public class CopySkippedFunction
{
    public string FunctionId { get; set; } = string.Empty;
    public string? Slug { get; set; }
    /// <summary>
    /// Defaults to "never_deployed" when no other reason is assigned.
    /// </summary>
    public string Reason { get; set; } = "never_deployed";
}

public static class ProjectEnvSeeds
{
    public static readonly string[] Names = ["dev", "prod"];
}
