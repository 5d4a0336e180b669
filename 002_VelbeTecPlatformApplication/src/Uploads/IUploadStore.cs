/*
 * Storage contract for upload entities: loads one by id, adds new ones, and saves changes to
 * existing ones.
 */
using VelbeTec.Platform.Domain.Uploads;

namespace VelbeTec.Platform.Application.Uploads;

/// <summary>
/// Persistence port for uploads.
/// </summary>
public interface IUploadStore
{
    /// <summary>
    /// Returns null rather than throwing when no upload has this id.
    /// </summary>
    Task<Upload?> GetByIdAsync(string uploadId, CancellationToken ct);
    Task AddAsync(Upload upload, CancellationToken ct);
    Task UpdateAsync(Upload upload, CancellationToken ct);
}
