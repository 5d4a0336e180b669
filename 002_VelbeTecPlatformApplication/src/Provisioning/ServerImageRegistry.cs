namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// One build of a repository's image: its version tag and the target architecture set it
/// was compiled for (<see cref="ServerImageArchitectures"/>: a listed architecture, <c>multi</c>,
/// or <c>unknown</c>).
/// </summary>
public sealed record ServerImageTagInfo(
    string Image,
    string Tag,
    string Digest,
    IReadOnlyList<string> Architectures,
    long? SizeBytes,
    DateTime PushedAt);

/// <summary>The work's image provenance, derived from the registry: which image the pinned
/// digest belongs to and when that digest was manifested (RR) — not what a release request said.</summary>
public sealed record ServerImageVersionRef(
    string Image,
    string Digest,
    DateTime UploadedAt);

/// <summary>A pushed image's content metadata, read at push time.</summary>
public sealed record ServerImageManifest(
    string Digest,
    IReadOnlyList<string> Architectures,
    long? SizeBytes);

/// <summary>
/// A short-lived pull grant for one project's image repository — the token the
/// cloud worker logs into the registry with.
/// </summary>
public sealed record ServerImageCredential(
    string Registry,
    string Repository,
    string Username,
    string Secret,
    DateTime ExpiresAt);

/// <summary>
/// The vocabulary of the version record's target set. A build lists the architectures it was
/// compiled for; a server image is pullable only by a target it actually carries, so the ready
/// indicator is per target, never "is the repo non-empty" (AS). <c>multi</c> is the aggregate
/// marker for a multi-architecture image — never a claim of either listed target, so a known
/// architecture is required to satisfy such a build.
/// </summary>
public static class ServerImageArchitectures
{
    /// <summary>No known target recorded.</summary>
    public const string Unknown = "unknown";

    /// <summary>Multiple targets, none named — provenance only; never satisfies a target.</summary>
    public const string Multi = "multi";

    /// <summary>The prefix of a multi-target fact that lacks the required target; the target follows it.</summary>
    public const string MultiWithout = "multi-without-";

    /// <summary>
    /// The architecture-set fact for one release: <see cref="Unknown"/> when no target is known,
    /// the single known target when there is exactly one, <see cref="MultiWithout"/> plus the
    /// required target when several are known but the required one is not among them, and plain
    /// <see cref="Multi"/> when several are known including the required one — blanks and
    /// <see cref="Unknown"/> excluded, duplicates counted once.
    /// </summary>
    public static string Describe(IReadOnlyList<string> architectures, string required)
    {
        // Blank entries and the unknown marker are dropped before counting, and duplicates
        // collapse under ordinal, case-sensitive comparison. For example, ["arm64", "arm64", ""]
        // counts as one target.
        var known = architectures.Where(a => !string.IsNullOrWhiteSpace(a) && a != Unknown)
            .Distinct(StringComparer.Ordinal).ToList();
        // Empty, all-blank or all-unknown input ends here.
        if (known.Count == 0) return Unknown;
        // A single known target is returned as it stands, even when it is not the required one.
        // For example, ["amd64"] with required "arm64" yields "amd64".
        if (known.Count == 1) return known[0];
        // Several targets without the required one name the missing target. For example, ["amd64",
        // "ppc64le"] with required "arm64" gives "multi-without-arm64".
        if (!known.Contains(required, StringComparer.Ordinal)) return MultiWithout + required;
        // This is reached only with two or more distinct known targets that include the required
        // one.
        return Multi;
    }

    /// <summary>True when a release's <paramref name="required"/> target is carried by the fact
    /// (<see cref="Multi"/> never is).</summary>
    public static bool Satisfies(IReadOnlyList<string> architectures, string required)
        => architectures.Contains(required, StringComparer.Ordinal);
}
