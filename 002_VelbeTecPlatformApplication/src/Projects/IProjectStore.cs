using VelbeTec.Platform.Domain.Organization;

namespace VelbeTec.Platform.Application.Projects;

/// <summary>
/// Project persistence. The Try* calls report whether the change took effect; plain writes return
/// nothing.
/// </summary>
public interface IProjectStore
{
    // an org's project list, optionally filtered by search
    Task<IReadOnlyList<Project>> SearchAsync(string orgId, ProjectSearch search, CancellationToken ct);
    /// <summary>
    /// idOrSlug accepts either form. includeDeleted decides whether deleted projects can match.
    /// </summary>
    Task<Project> FindAsync(string orgId, string idOrSlug, bool includeDeleted, CancellationToken ct);
    /// <summary>
    /// The slug check is global, not per org, like FindBySlugGlobalAsync.
    /// </summary>
    Task<bool> SlugExistsAsync(string slug, CancellationToken ct);
    // slug lookup across every org
    Task<Project> FindBySlugGlobalAsync(string slug, CancellationToken ct);
    // live examples of an org
    Task<int> CountLiveExamplesAsync(string orgId, CancellationToken ct);
    Task<IReadOnlyList<string>> ListNamesAsync(string orgId, CancellationToken ct);
    Task<IReadOnlyList<Project>> ListAllAsync(CancellationToken ct);
    Task<IReadOnlyList<Project>> ListActiveAsync(CancellationToken ct);
    Task<IReadOnlyList<Project>> ListAllForOrgAsync(string orgId, CancellationToken ct);
    Task<Project> FindByIdAsync(string projectId, CancellationToken ct);
    // projects due for purge
    Task<IReadOnlyList<Project>> ListPurgeDueAsync(DateTime nowUtc, CancellationToken ct);
    // purge claim; returns true when this caller won the claim
    Task<bool> TryClaimForPurgeAsync(string projectId, DateTime nowUtc, CancellationToken ct);
    // release a purge claim
    Task<bool> TryUnclaimPurgeAsync(string projectId, DateTime nowUtc, CancellationToken ct);
    // park an unrun purge with its error
    Task SetPurgeErrorAsync(string projectId, string error, CancellationToken ct);
    // hard-delete the row
    Task DeleteAsync(Project project, CancellationToken ct);
    Task AddAsync(Project project, CancellationToken ct);
    Task UpdateAsync(Project project, CancellationToken ct);
    /// <summary>
    /// purgeAt may be null, matching what IProjectRetentionPolicy.PurgeAtFor can return.
    /// </summary>
    Task<bool> TryDeactivateAsync(string projectId, DateTime nowUtc, DateTime? purgeAt, CancellationToken ct);
    Task<IReadOnlyList<string>> ListDeactivatedIdsAsync(CancellationToken ct);
    /// <summary>
    /// Deactivation failures are recorded separately from SetPurgeErrorAsync.
    /// </summary>
    Task SetDeactivationErrorAsync(string projectId, string error, CancellationToken ct);
    Task<bool> TrySchedulePurgeAsync(string projectId, DateTime purgeAt, CancellationToken ct);
    Task<bool> TryRestoreAsync(string projectId, DateTime nowUtc, CancellationToken ct);
}
