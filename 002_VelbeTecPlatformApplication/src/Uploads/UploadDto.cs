namespace VelbeTec.Platform.Application.Uploads;

/// <summary>
/// Resource projection of an upload.
/// </summary>
public sealed record UploadDto(
    string UploadId,
    string Kind,
    string Status,
    long SizeBytes,
    string ContentType,
    string Checksum,
    string ChecksumAlgorithm,
    DateTime CreatedAt,
    DateTime? CompletedAt,
    string? Url = null);
