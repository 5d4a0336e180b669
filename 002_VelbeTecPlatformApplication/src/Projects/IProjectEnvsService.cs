/*
 * Operations on a project's envs, each scoped by org id and project id and each returning
 * ProjectEnvDto data. They cover listing, creation (optionally by copying another env), relinking,
 * deletion, restore, erasure, undoing a delete and setting the local-development flag.
 */
namespace VelbeTec.Platform.Application.Projects;

public interface IProjectEnvsService
{
    Task<IReadOnlyList<ProjectEnvDto>> ListAsync(string orgId, string projectId, CancellationToken ct);
    Task<ProjectEnvDto> GetAsync(string orgId, string projectId, string envId, CancellationToken ct);
    // copyFromEnvId = create the env as a copy of another
    Task<ProjectEnvDto> CreateAsync(string orgId, string projectId, ProjectEnvCreateRequest req, string? copyFromEnvId, CancellationToken ct);
    Task<ProjectEnvDto> RelinkAsync(string orgId, string projectId, string envId, CancellationToken ct);
    /// <summary>
    /// Delete is the only operation that accepts an optional ifMatch value.
    /// </summary>
    Task<ProjectEnvDto> DeleteAsync(string orgId, string projectId, string envId, string? ifMatch, CancellationToken ct);
    /// <summary>
    /// Restore and Erase take an optional actor id, but UndoDelete does not.
    /// </summary>
    Task<ProjectEnvDto> RestoreAsync(string orgId, string projectId, string envId, string? actorId, CancellationToken ct);
    Task<ProjectEnvDto> EraseAsync(string orgId, string projectId, string envId, string? actorId, CancellationToken ct);
    Task<ProjectEnvDto> UndoDeleteAsync(string orgId, string projectId, string envId, CancellationToken ct);
    // local-development flag
    Task<ProjectEnvDto> SetLocalDevelopmentAsync(string orgId, string projectId, string envId, bool localDevelopment, CancellationToken ct);
}
