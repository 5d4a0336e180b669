/*
 * Declares the deploy operations for a project: a filtered, paged listing, lookup, log streaming,
 * deploying from a commit, promotion, purge and a reconcile pass that takes no project. The
 * interface is marked ExampleLocked.
 */
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Application.Abstractions;

[ExampleLocked]
public interface IDeploysService
{
    /// <summary>
    /// Every filter argument except projectId is nullable. The cursor and limit values page the
    /// result into a Page&lt;DeployDto&gt;.
    /// </summary>
    Task<Page<DeployDto>> ListAsync(string projectId, string? status, string? buildStatus, string? branch,
        string? env, string? cursor, int limit, CancellationToken ct);
    Task<DeployDto> GetAsync(string projectId, string env, string deployId, CancellationToken ct);
    /// <summary>
    /// Unlike GetAsync, this takes no env argument and returns the log as a Stream instead of a
    /// DTO.
    /// </summary>
    Task<Stream> GetLogAsync(string projectId, string deployId, CancellationToken ct);
    Task<DeployDto> FromCommitAsync(string projectId, DeployFromCommitRequest req, CancellationToken ct);
    Task<DeployDto> PromoteAsync(string projectId, string deployId, PromoteDeployRequest req, CancellationToken ct);
    Task PurgeAsync(string projectId, string env, string deployId, CancellationToken ct);
    /// <summary>
    /// This is the only member marked ExampleAllowed, and the only one with no projectId.
    /// </summary>
    [ExampleAllowed]
    Task<int> ReconcileDrainingDeploysAsync(CancellationToken ct);
}
