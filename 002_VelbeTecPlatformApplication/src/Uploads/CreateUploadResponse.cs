namespace VelbeTec.Platform.Application.Uploads;

/// <summary>
/// Response to an upload creation: the upload id, the presigned PUT URL,
/// its expiry and the headers the PUT request must carry.
/// </summary>
public sealed record CreateUploadResponse(
    string UploadId,
    string PutUrl,
    DateTime ExpiresAt,
    IReadOnlyDictionary<string, string> RequiredHeaders);
