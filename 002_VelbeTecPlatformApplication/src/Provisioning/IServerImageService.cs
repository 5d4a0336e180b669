namespace VelbeTec.Platform.Application.Provisioning;

using VelbeTec.Platform.Application.Records;
using VelbeTec.Platform.Application.Functions;

/// <summary>
/// Digest and LastUpdatedAt are nullable here, whereas ServerImageTagInfo's Digest is not.
/// </summary>
public sealed record ServerImageTagDto(
    string Image, string Tag, bool Present, string? Digest, DateTime? LastUpdatedAt);
public sealed record ServerImageVersionDto(
    string Image, string Digest, DateTime LastUpdatedAt, IReadOnlyList<string> Tags,
    bool InUseByLivePool, int MinimumRetentionHours);
/// <summary>
/// GcBlockedByLivePool covers the whole list, next to the per-version InUseByLivePool.
/// </summary>
public sealed record ServerImageListDto(
    bool GcBlockedByLivePool, IReadOnlyList<ServerImageTagDto> Tags, IReadOnlyList<ServerImageVersionDto> Versions);
/// <summary>
/// Every member after SparseClonePath is optional and null unless set.
/// </summary>
public sealed record ServerImageCredentialsDto(
    string Registry, string Username, string Password, DateTime ExpiresAt, string SparseClonePath,
    ServerImageUploadLimitsDto? UploadLimits = null,
    long? MachineDiskBytes = null,
    IReadOnlyList<RecordsWorldSchemaArtefact>? WorldSchema = null,
    int? WorldSchemaSchemaVersion = null,
    string? WorldSchemaContractDigest = null,
    string? WorldToolingImage = null,
    IReadOnlyList<string>? WorldToolingIgnorePaths = null);
/// <summary>Per-deployment OCI artifact upload limits.</summary>
public sealed record ServerImageUploadLimitsDto(
    long? MaxFileBytes,
    long? MaxArtefactBytes);

/// <summary>Operator-facing API over one project's server images.</summary>
public interface IServerImageService
{
    Task<ServerImageListDto> ListAsync(string projectId, CancellationToken ct);
    Task<ServerImageCredentialsDto> IssueCredentialsAsync(
        string projectId, OperatorRef actor, CancellationToken ct);
    Task DeleteTagAsync(string projectId, string image, string tag, OperatorRef actor, CancellationToken ct);
    /// <summary>Runs image retention and returns the number of versions it removed.</summary>
    Task<int> RunRetentionAsync(CancellationToken ct);
}
