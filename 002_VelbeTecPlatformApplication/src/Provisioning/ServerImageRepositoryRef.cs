namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// A project's server-image repository: <c>&lt;Registry&gt;/&lt;Repository&gt;/&lt;image&gt;:&lt;tag&gt;</c> (or
/// <c>…@sha256:&lt;digest&gt;</c> once pinned).
/// </summary>
public sealed record ServerImageRepositoryRef(string Registry, string Repository)
{
    /// <summary>
    /// Full pull reference for an image slug. A non-empty <paramref name="digest"/> appends
    /// <c>@&lt;digest&gt;</c> after the tag, so the pull resolves the exact manifest.
    /// </summary>
    public string ImageRef(string image, string tag, string? digest = null) =>
        string.IsNullOrEmpty(digest) ? $"{Registry}/{Repository}/{image}:{tag}" : $"{Registry}/{Repository}/{image}:{tag}@{digest}";
}
