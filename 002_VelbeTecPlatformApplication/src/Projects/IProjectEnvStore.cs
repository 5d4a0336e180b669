using VelbeTec.Platform.Domain.Organization;

namespace VelbeTec.Platform.Application.Projects;

/// <summary>
/// State changes are Try* calls that return bool, so check the result rather than assume the
/// transition ran. Times come in as nowUtc, so the store is not the clock.
/// </summary>
public interface IProjectEnvStore
{
    Task<IReadOnlyList<ProjectEnv>> ListAsync(string projectId, CancellationToken ct);
    Task<ProjectEnv> FindAsync(string projectId, string envId, CancellationToken ct);
    // find by id alone
    Task<ProjectEnv> FindByIdAsync(string envId, CancellationToken ct);
    // the env of a project by its name
    Task<ProjectEnv> FindByNameAsync(string projectId, string name, CancellationToken ct);
    /// <summary>
    /// state is matched as a plain string, so pass the exact stored state value.
    /// </summary>
    Task<IReadOnlyList<ProjectEnv>> ListInStateAsync(string state, CancellationToken ct);
    // exclusive, leased claim for a copy, and its finish
    Task<bool> TryClaimForCopyAsync(string envId, string leaseOwner, DateTime nowUtc, DateTime leaseExpiresAt, CancellationToken ct);
    /// <summary>
    /// Pass the same leaseOwner that won TryClaimForCopyAsync.
    /// </summary>
    Task<bool> TryFinishCopyAsync(ProjectEnv env, string leaseOwner, CancellationToken ct);
    // delete claim
    Task<bool> TryClaimForTeardownAsync(string envId, DateTime nowUtc, CancellationToken ct);
    // undo a delete back to restoredState
    Task<bool> TryUndoDeleteAsync(string envId, string restoredState, DateTime nowUtc, CancellationToken ct);
    // deactivate one env
    Task<bool> TryDeactivateAsync(string envId, DateTime nowUtc, DateTime? purgeAt, CancellationToken ct);
    // bulk form: deactivate every env of a project
    Task<long> DeactivateForProjectAsync(string projectId, DateTime nowUtc, DateTime? purgeAt, CancellationToken ct);
    // envs due for purge
    Task<IReadOnlyList<ProjectEnv>> ListPurgeDueAsync(DateTime nowUtc, CancellationToken ct);
    // envs not currently serving
    Task<IReadOnlyList<ProjectEnv>> ListNotServingAsync(CancellationToken ct);
    // purge claim
    Task<bool> TryClaimForPurgeAsync(string envId, DateTime nowUtc, CancellationToken ct);
    // reschedule a purge
    Task<bool> TrySchedulePurgeAsync(string envId, DateTime purgeAt, CancellationToken ct);
    // restore a deleted env → restoredState
    Task<bool> TryRestoreAsync(string envId, string restoredState, DateTime nowUtc, CancellationToken ct);
    // bulk form: restore the project's envs deleted since deletedAtFloor
    Task<IReadOnlyList<ProjectEnv>> RestoreForProjectAsync(string projectId, DateTime deletedAtFloor, DateTime nowUtc, CancellationToken ct);
    // teardown parking: store the error, optionally clearing deletedAt
    Task<bool> TryParkTeardownErrorAsync(string envId, string error, bool clearDeletedAt, DateTime nowUtc, CancellationToken ct);
    /// <summary>
    /// Sets the local-development flag to value, stamped with nowUtc.
    /// </summary>
    Task<bool> TrySetLocalDevelopmentAsync(string envId, bool value, DateTime nowUtc, CancellationToken ct);
    /// <summary>
    /// Unconditional add, update and delete. They return no result, unlike the Try* transitions
    /// above.
    /// </summary>
    Task AddAsync(ProjectEnv env, CancellationToken ct);
    Task UpdateAsync(ProjectEnv env, CancellationToken ct);
    Task DeleteAsync(ProjectEnv env, CancellationToken ct);
}
