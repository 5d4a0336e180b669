using VelbeTec.Platform.Domain.Storefronts;

namespace VelbeTec.Platform.Application.Storefronts;

/// <summary>
/// Persistence port for storefronts.
///
/// A storefront and its items are ONE aggregate: <see cref="FindWithItemsAsync"/> hydrates
/// the collection. <see cref="UpdateAsync"/> is a wholesale replacement of that aggregate —
/// the service layer does the partial merge — so the implementation must reconcile BOTH the
/// header row and the item set (insert / update / remove) within one transaction.
/// </summary>
public interface IStorefrontStore
{
    /// <summary>All storefronts in the scope, optionally filtered by the search.
    /// Item bodies are NOT loaded.</summary>
    Task<IReadOnlyList<Storefront>> SearchAsync(string projectId, string env, StorefrontSearch search, CancellationToken ct);

    /// <summary>The storefront with its full item set, or null if it doesn't exist.</summary>
    Task<Storefront?> FindWithItemsAsync(string projectId, string env, string id, CancellationToken ct);

    /// <summary>Find BY id alone — no scope filter. Null when absent.</summary>
    Task<Storefront?> FindByIdAsync(string id, CancellationToken ct);

    /// <summary>
    /// True when any live storefront in this scope has an item that references
    /// <paramref name="itemId"/>.
    /// </summary>
    Task<bool> AnyLiveReferencingItemAsync(string projectId, string env, string itemId, CancellationToken ct);

    /// <summary>Insert a new storefront and its items.</summary>
    Task AddAsync(Storefront storefront, CancellationToken ct);

    /// <summary>
    /// Replace the storefront row and reconcile its item set to exactly
    /// <c>storefront.Items</c> (insert new entries, update existing, remove missing).
    /// <paramref name="removedItems"/> (optional) is the caller's snapshot of the items
    /// removed by this update.
    /// </summary>
    Task UpdateAsync(Storefront storefront, CancellationToken ct, IReadOnlyCollection<StorefrontItem>? removedItems = null);

    /// <summary>
    /// Delete the storefront AND its items.
    /// </summary>
    Task DeleteAsync(Storefront storefront, CancellationToken ct);
}
