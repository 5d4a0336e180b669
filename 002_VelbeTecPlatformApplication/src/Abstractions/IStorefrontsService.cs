/*
 * Env-scoped storefront operations addressed by project, environment and storefront id: filtered
 * paged listing, create, partial patch, soft-delete with undo, restore, publish toggling and
 * duplication.
 */
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Storefronts;

namespace VelbeTec.Platform.Application.Abstractions;

public interface IStorefrontsService
{
    Task<Page<StorefrontDto>> ListAsync(string projectId, string env, StorefrontsFilter f, CancellationToken ct);
    Task<StorefrontDto?> GetAsync(string projectId, string env, string id, CancellationToken ct);
    Task<StorefrontDto> CreateAsync(string projectId, string env, StorefrontCreateRequest req, CancellationToken ct);
    /// <summary>Partial update.</summary>
    Task<StorefrontDto?> PatchAsync(string projectId, string env, string id, StorefrontPatchRequest req, CancellationToken ct);
    /// <summary>
    /// Deletion returns a nullable storefront rather than nothing, so callers must handle null.
    /// </summary>
    Task<StorefrontDto?> DeleteAsync(string projectId, string env, string id, CancellationToken ct);
    /// <summary>Reverts a soft-delete (not an archive restore).</summary>
    Task<StorefrontDto?> UndoDeleteAsync(string projectId, string env, string id, CancellationToken ct);
    /// <summary>
    /// Distinct from UndoDeleteAsync, which the interface limits to reverting a soft-delete, not
    /// restoring from an archive.
    /// </summary>
    Task<StorefrontDto?> RestoreAsync(string projectId, string env, string id, CancellationToken ct);
    Task<StorefrontDto?> PublishAsync(string projectId, string env, string id, CancellationToken ct);
    Task<StorefrontDto?> UnpublishAsync(string projectId, string env, string id, CancellationToken ct);
    Task<StorefrontDto?> DuplicateAsync(string projectId, string env, string id, CancellationToken ct);
}
