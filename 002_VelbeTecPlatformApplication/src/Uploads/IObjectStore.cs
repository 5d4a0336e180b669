namespace VelbeTec.Platform.Application.Uploads;

/// <summary>A signed direct-upload URL plus what the client must send with the PUT.</summary>
public sealed record SignedPutUrl(
    string Url,
    IReadOnlyDictionary<string, string> RequiredHeaders,
    DateTime ExpiresAt);

/// <summary>What the store observed about a stored object.</summary>
public sealed record ObjectMetadata(
    long SizeBytes,
    string? ContentType,
    string? Checksum,
    string? ChecksumAlgorithm);
