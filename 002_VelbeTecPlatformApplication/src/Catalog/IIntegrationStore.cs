/*
 * Integration records are stored per project and keyed within it by platform id.
 * ListConnectedAsync alone ignores project scope.
 */
using VelbeTec.Platform.Domain.Catalog;

namespace VelbeTec.Platform.Application.Catalog;

public interface IIntegrationStore
{
    Task<IReadOnlyList<Integration>> ListAsync(string projectId, CancellationToken ct);

    /// <summary>
    /// Every connected <see cref="Integration"/> document, unscoped by project.
    /// </summary>
    Task<IReadOnlyList<Integration>> ListConnectedAsync(CancellationToken ct);

    /// <summary>
    /// The platformId here is the same key that IPlatformStoreClient.PlatformId is matched against
    /// through Integration.PlatformId.
    /// </summary>
    Task<Integration> GetAsync(string projectId, string platformId, CancellationToken ct);
    Task AddAsync(Integration integration, CancellationToken ct);
    Task UpdateAsync(Integration integration, CancellationToken ct);
}
