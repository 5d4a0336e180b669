/*
 * Declares project management within an organization: listing, get, create, patch, delete with
 * undo, restore, erase, open, creating an example project, and an activity feed. Calls that change
 * a project take an actorId, and so does ListAsync. Every single-project call returns a
 * ProjectDto.
 */
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Projects;

namespace VelbeTec.Platform.Application.Abstractions;

public interface IProjectsService
{
    Task<Page<ProjectDto>> ListAsync(string orgId, string actorId, ProjectsFilter f, CancellationToken ct);
    Task<ProjectDto> GetAsync(string orgId, string projectId, CancellationToken ct);
    Task<ProjectDto> CreateAsync(string orgId, ProjectCreateRequest req, string actorId, CancellationToken ct);
    Task<ProjectDto> PatchAsync(string orgId, string projectId, ProjectPatchRequest req, string actorId, CancellationToken ct);
    /// <summary>
    /// Delete, undo-delete, restore and erase are separate calls, each taking an actorId.
    /// </summary>
    Task<ProjectDto> DeleteAsync(string orgId, string projectId, string actorId, CancellationToken ct);
    Task<ProjectDto> UndoDeleteAsync(string orgId, string projectId, string actorId, CancellationToken ct);
    Task<ProjectDto> RestoreAsync(string orgId, string projectId, string actorId, CancellationToken ct);
    Task<ProjectDto> EraseAsync(string orgId, string projectId, string actorId, CancellationToken ct);
    Task<ProjectDto> OpenAsync(string orgId, string projectId, CancellationToken ct);
    Task<ProjectDto> CreateExampleAsync(string orgId, string actorId, CancellationToken ct);
    /// <summary>
    /// ActivityAsync takes only orgId and a filter, with no projectId or actorId.
    /// </summary>
    Task<Page<ProjectActivityEntryDto>> ActivityAsync(string orgId, ProjectActivityFilter f, CancellationToken ct);
}
