using VelbeTec.Platform.Domain.Catalog;

namespace VelbeTec.Platform.Application.Catalog;

/// <summary>
/// Catalog persistence contract.
/// </summary>
public interface ICatalogItemStore
{
    /// <summary>
    /// offset and limit page the result. HasMore stands in for a total count. statuses, q and sort
    /// are nullable.
    /// </summary>
    Task<(IReadOnlyList<CatalogItem> Items, bool HasMore)> SearchAsync(string projectId, string env,
        IReadOnlyList<string>? statuses, string? q, string? sort, int offset, int limit, CancellationToken ct);

    Task<CatalogItem> GetWithChildrenAsync(string projectId, string env, string itemId, CancellationToken ct);

    /// <summary>
    /// ALL catalog items in <paramref name="projectId"/> + <paramref name="env"/> whose
    /// <c>Bundle</c> references at least one id in <paramref name="itemIds"/>, regardless of
    /// status.
    /// </summary>
    Task<IReadOnlyList<CatalogItem>> ListBundlesContainingAsync(string projectId, string env, IReadOnlyCollection<string> itemIds, CancellationToken ct);

    /// <summary>
    /// The given items PLUS each one's children (item_entries + mappings + bundle).
    /// Returns only items that exist.
    /// </summary>
    Task<IReadOnlyList<CatalogItem>> ListWithMappingsAsync(string projectId, string env, IReadOnlyCollection<string> ids, CancellationToken ct);
    /// <summary>
    /// exceptItemId removes one item from the check, so an item being edited does not collide with
    /// its own SKU; null removes none.
    /// </summary>
    Task<bool> SkuExistsAsync(string projectId, string env, string sku, string? exceptItemId, CancellationToken ct);
    Task AddAsync(CatalogItem item, CancellationToken ct);

    /// <summary>
    /// Persists an item edit: <paramref name="removedMappings"/>/<paramref name="removedBundle"/>
    /// are the mappings and bundle entries the caller decided should be dropped.
    /// </summary>
    Task UpdateAsync(CatalogItem item, IReadOnlyCollection<CatalogMapping> removedMappings, IReadOnlyCollection<BundleEntry> removedBundle, CancellationToken ct);

    /// <summary>
    /// Takes the loaded item rather than an id, so the caller must resolve it first.
    /// </summary>
    Task DeleteAsync(CatalogItem item, CancellationToken ct);

    /// <summary>Deletes every catalog item (and its children) in a project + environment. Returns the total deleted row count.</summary>
    Task<int> DeleteEnvAsync(string projectId, string env, CancellationToken ct);
}
