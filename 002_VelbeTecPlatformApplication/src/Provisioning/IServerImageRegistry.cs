namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>Management seam for one upstream registry namespace. Repository names are project-scoped.</summary>
public interface IServerImageRegistry
{
    ServerImageRepositoryRef RepositoryFor(string projectId);
    Task EnsureRepositoryAsync(string projectId, CancellationToken ct);
    Task<IReadOnlyList<string>> ListProjectsAsync(CancellationToken ct);
    /// <summary>
    /// A listed tag can report Present false, so appearing in the listing does not prove the image
    /// exists.
    /// </summary>
    Task<IReadOnlyList<ServerImageTagInfo>> ListTagsAsync(string projectId, CancellationToken ct);
    Task<ServerImageManifest> GetManifestAsync(string projectId, string image, string tag, CancellationToken ct);
    Task<bool> DeleteTagAsync(string projectId, string image, string tag, CancellationToken ct);
    /// <summary>Delete one exact image version by digest.</summary>
    Task<bool> DeleteVersionAsync(string projectId, string image, string digest, CancellationToken ct);
    /// <summary>Delete versions which are untagged, older than the cutoff and not in <paramref name="keep"/>.</summary>
    Task<IReadOnlyList<ServerImageVersionRef>> PruneUntaggedAsync(
        string projectId, DateTime uploadedBefore, IReadOnlySet<string> keep, CancellationToken ct);
    /// <summary>
    /// The credential is per project and carries an ExpiresAt, so issue a new one after it passes.
    /// </summary>
    Task<ServerImageCredential> IssueCredentialAsync(string projectId, CancellationToken ct);
}
