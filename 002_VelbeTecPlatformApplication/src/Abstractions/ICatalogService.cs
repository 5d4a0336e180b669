/*
 * Declares the contract for catalog items within a project and environment: paged summaries, full
 * item reads, create, replace, patch, delete and duplicate, per-item analytics, bulk sync and bulk
 * delete, and per-platform mapping operations.
 */
using VelbeTec.Platform.Application.Catalog;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Abstractions;

public interface ICatalogService
{
    Task<Page<ItemSummaryDto>> ListAsync(string projectId, string env, CatalogItemFilter f, CancellationToken ct);
    Task<ItemDto> GetAsync(string projectId, string env, string itemId, CancellationToken ct);
    Task<ItemDto> CreateAsync(string projectId, string env, ItemCreateRequest req, CancellationToken ct);
    /// <summary>
    /// ReplaceAsync reuses ItemCreateRequest, taking a full item body, while PatchAsync takes its
    /// own ItemPatchRequest.
    /// </summary>
    Task<ItemDto> ReplaceAsync(string projectId, string env, string itemId, ItemCreateRequest req, CancellationToken ct);
    Task<ItemDto> PatchAsync(string projectId, string env, string itemId, ItemPatchRequest req, CancellationToken ct);
    Task DeleteAsync(string projectId, string env, string itemId, CancellationToken ct);
    Task<ItemDto> DuplicateAsync(string projectId, string env, string itemId, DuplicateItemRequest req, CancellationToken ct);
    Task<ItemAnalyticsDto> GetAnalyticsAsync(string projectId, string env, string itemId, CancellationToken ct);
    /// <summary>
    /// Both bulk calls return a BulkResultDto instead of individual items.
    /// </summary>
    Task<BulkResultDto> BulkSyncAsync(string projectId, string env, BulkSyncRequest req, CancellationToken ct);
    Task<BulkResultDto> BulkDeleteAsync(string projectId, string env, BulkDeleteRequest req, CancellationToken ct);
    /// <summary>
    /// Each mapping call names one itemId and one platformId and returns that single MappingDto.
    /// </summary>
    Task<MappingDto> RetryMappingSyncAsync(string projectId, string env, string itemId, string platformId, CancellationToken ct);
    Task<MappingDto> CreateMappingOnPlatformAsync(string projectId, string env, string itemId, string platformId, CancellationToken ct);
}
