using VelbeTec.Platform.Domain.Functions;

namespace VelbeTec.Platform.Application.Functions;

/// <summary>
/// Branch-bind table persistence.
/// </summary>
public interface IBranchEnvBindingStore
{
    /// <summary>
    /// No branch filter; returns every binding of the project.
    /// </summary>
    Task<IReadOnlyList<BranchEnvBinding>> ListAsync(string projectId, CancellationToken ct);
    Task<BranchEnvBinding> FindAsync(string projectId, string bindingId, CancellationToken ct);
    /// <summary>
    /// Returns null when the branch has no binding in this project, unlike FindAsync, whose return
    /// type is not nullable.
    /// </summary>
    Task<BranchEnvBinding?> FindByBranchAsync(string projectId, string branch, CancellationToken ct);
    Task AddAsync(BranchEnvBinding binding, CancellationToken ct);
    Task UpdateAsync(BranchEnvBinding binding, CancellationToken ct);
    Task DeleteAsync(BranchEnvBinding binding, CancellationToken ct);

    /// <summary>
    /// Removes every binding pointing at <paramref name="envId"/>, regardless of
    /// owning project.
    /// </summary>
    Task DeleteByEnvIdAsync(string envId, CancellationToken ct);
}
