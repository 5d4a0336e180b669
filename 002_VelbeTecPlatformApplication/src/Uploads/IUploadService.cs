/*
 * Contract for the upload lifecycle: create, read and finalize an upload, then resolve its
 * completed key by expected kind or a stored reference's URL.
 */
namespace VelbeTec.Platform.Application.Uploads;

public interface IUploadService
{
    Task<CreatedUpload> CreateAsync(CreateUploadRequest req, CancellationToken ct);
    Task<UploadDto> GetAsync(string uploadId, CancellationToken ct);
    Task<UploadDto> FinalizeAsync(string uploadId, CancellationToken ct);
    Task<string> ResolveCompletedKeyAsync(string uploadId, string expectedKind, CancellationToken ct);
    Task<string> ResolveStoredUrlAsync(string storedReference, CancellationToken ct);
}
