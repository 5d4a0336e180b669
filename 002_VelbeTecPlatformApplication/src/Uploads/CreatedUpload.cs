namespace VelbeTec.Platform.Application.Uploads;

/// <summary>
/// Projection of a freshly created upload, including the presigned PUT URL
/// the caller supplies bytes to and the headers that request must carry.
/// </summary>
public sealed record CreatedUpload(
    string UploadId,
    string PutUrl,
    DateTime ExpiresAt,
    IReadOnlyDictionary<string, string> RequiredHeaders);
