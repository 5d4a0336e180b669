using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Enforces that a requested executor (docker) image version exists in the server-image registry
/// before a pool/machine create. A push/reserve is refused in-process with
/// <c>image_version_not_found</c> on an unpushed repo/tag, instead of failing downstream on the pull.
/// The resolved content digest is returned for pinning on a pool.
/// </summary>
public sealed class ImageVersionGate
{
    /// <summary>
    /// Shared gate with no registry. With it, EnsureUsableAsync succeeds only for the in-memory
    /// provider and CurrentDigestAsync always returns null.
    /// </summary>
    public static readonly ImageVersionGate Unconfigured = new(null, null);

    private readonly IServerImageRegistry? _registry;
    private readonly ServerImagesOptions _options;

    public ImageVersionGate(IServerImageRegistry? registry, ServerImagesOptions? options = null)
    {
        _registry = registry;
        // The defaults keep RequiredArchitecture readable when no options are passed.
        _options = options ?? new ServerImagesOptions();
    }

    public bool IsConfigured => _registry is not null;

    /// <summary>
    /// Composes the full docker pull reference for a machine slot. A pinned <paramref name="digest"/>
    /// (<c>sha256:…</c>) is appended after the tag as <c>:tag@sha256:…</c>. Without a pin it keeps
    /// the tag-only form. Returns <c>null</c> when no registry is configured.
    /// </summary>
    public string ImageRef(string projectId, string executorSlug, string tag, string? digest = null) =>
        _registry?.RepositoryFor(projectId).ImageRef(executorSlug, tag, digest)!;

    /// <summary>
    /// Verifies the version is pushed (otherwise <c>image_version_not_found</c>) and runnable on the
    /// supported silicon (otherwise <c>image_architecture_mismatch</c>), then returns its content
    /// digest — unless <paramref name="provider"/> is the in-memory dev/test fake, which pulls
    /// nothing (and returns empty), so no registry is required.
    /// </summary>
    public async Task<string> EnsureUsableAsync(string projectId, string provider, string executorSlug, string tag, CancellationToken ct)
    {
        if (_registry is null)
        {
            // This bypass applies only while no registry is configured. With a registry, the
            // in-memory provider is checked like any other.
            if (string.Equals(provider, "in-memory", StringComparison.Ordinal))
            {
                return string.Empty;
            }

            throw DomainException.ImageRegistryNotConfigured();
        }

        // Existence is checked before architecture, so an unpushed tag reports
        // image_version_not_found rather than a mismatch.
        var manifest = await _registry.GetManifestAsync(projectId, executorSlug, tag, ct)
            ?? throw DomainException.ImageVersionNotFound(executorSlug, tag);

        if (!ServerImageArchitectures.Satisfies(manifest.Architectures, _options.RequiredArchitecture))
        {
            throw DomainException.ImageArchitectureMismatch(
                executorSlug,
                tag,
                ServerImageArchitectures.Describe(manifest.Architectures, _options.RequiredArchitecture),
                _options.RequiredArchitecture);
        }

        return manifest.Digest;
    }

    /// <summary>
    /// The tag's digest as currently pushed, or <c>null</c> when the registry is unconfigured or the
    /// exact version is absent.
    /// </summary>
    public async Task<string?> CurrentDigestAsync(
        string projectId, string executorSlug, string tag, CancellationToken ct)
    {
        if (_registry is null)
        {
            return null;
        }

        // An absent version returns null here instead of throwing, and no architecture check is
        // made.
        var manifest = await _registry.GetManifestAsync(projectId, executorSlug, tag, ct);
        return manifest?.Digest;
    }
}
