/*
 * Service contract for branch-to-environment bindings, scoped by org and project: list by branch,
 * get, create, update and delete. Update and delete also take an ifMatch string, while reads and
 * create do not.
 */
namespace VelbeTec.Platform.Application.Functions;

public interface IBranchEnvBindingsService
{
    Task<IReadOnlyList<BranchEnvBindingDto>> ListAsync(string orgId, string projectId, string branch, CancellationToken ct);
    Task<BranchEnvBindingDto> GetAsync(string orgId, string projectId, string bindingId, CancellationToken ct);
    Task<BranchEnvBindingDto> CreateAsync(string orgId, string projectId, BranchEnvBindingCreateRequest req, CancellationToken ct);
    /// <summary>
    /// Update takes a patch request rather than a full binding, together with the ifMatch value.
    /// </summary>
    Task<BranchEnvBindingDto> UpdateAsync(string orgId, string projectId, string bindingId, BranchEnvBindingPatchRequest req, string ifMatch, CancellationToken ct);
    Task DeleteAsync(string orgId, string projectId, string bindingId, string ifMatch, CancellationToken ct);
}
