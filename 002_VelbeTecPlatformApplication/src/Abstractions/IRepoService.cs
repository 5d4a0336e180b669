/*
 * Contract for reading, connecting and disconnecting a project's repository, keyed by organization
 * and project ids.
 */
using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>Manual repository connect per project.</summary>
public interface IRepoService
{
    /// <summary>
    /// The result is nullable, so callers must handle null.
    /// </summary>
    Task<RepoDto?> GetAsync(string orgId, string projectId, CancellationToken ct);
    Task<RepoDto> ConnectAsync(string orgId, string projectId, ConnectRepoRequest req, CancellationToken ct);
    Task DisconnectAsync(string orgId, string projectId, CancellationToken ct);
}
