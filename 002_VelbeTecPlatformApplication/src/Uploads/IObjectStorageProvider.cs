/*
 * Abstracts object storage: issues signed upload and download URLs valid for a given lifetime,
 * reads object metadata, copies objects between keys, and resolves public URLs synchronously.
 */
namespace VelbeTec.Platform.Application.Uploads;

public interface IObjectStorageProvider
{
    Task<SignedPutUrl> CreateSignedPutUrlAsync(
        string objectKey, string contentType, long sizeBytes, TimeSpan ttl, CancellationToken ct);
    /// <summary>
    /// The metadata result is nullable, so callers must handle a null return.
    /// </summary>
    Task<ObjectMetadata?> GetObjectMetadataAsync(string objectKey, CancellationToken ct);
    Task CopyObjectAsync(string sourceKey, string destinationKey, CancellationToken ct);
    string ResolvePublicUrl(string objectKey);
    Task<string> ResolveSignedGetUrlAsync(string objectKey, TimeSpan ttl, CancellationToken ct);
}
