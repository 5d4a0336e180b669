using VelbeTec.Platform.Domain.Functions;

namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>
/// One snapshot's runtime config to materialise as a Cloud Run Service's
/// <c>template</c> (ADR-0020 §2.5, §2.6). Built from a function's
/// <c>FunctionServiceBinding</c> plus the snapshot's image + env.
/// </summary>
public sealed record DeployFromImageRequest(
    string ProjectId,
    string Env,
    string FunctionSlug,
    string ServiceName, // no Cloud Run API call — the #1.9 apply / renderer need it to derive the Service id/hostname
    string Image,
    string Kind,           // ScalerKind literal, e.g. "ClassicScaler"
    string FunctionRowId,  // = FunctionId (§2.6 LB-map key)
    IReadOnlyDictionary<string, string> EnvVars,
    int MemoryMb,
    int TimeoutS,
    int MaxConcurrency,
    ScalingSpec Scaling,
    string? Tag = null,    // design §2.3 #1.3 — tag-preview revision; null = the always-on live serving site
    string? DeploymentId = null); // design §2.3 #1.10.1 — set iff this revision is real traffic (main-branch push);
                                  // the LBCacheListener pins the routing-URL-map route to it at Live, else re-derives

/// <summary>
/// Result of a Cloud Run apply: <c>Live</c>, <c>Applying</c> with the deploy id
/// to follow up on, or <c>Rejected</c> with a detail message.
/// </summary>
public sealed record CloudRunApplyResult(
    CloudRunApplyStatus Status,
    string? DeployId = null,
    string? Detail = null)
{
    /// <summary>
    /// Live and Applying leave Detail null. Only Rejected carries a message, and only Applying
    /// carries DeployId.
    /// </summary>
    public static CloudRunApplyResult Live() => new(CloudRunApplyStatus.Live);
    /// <summary>
    /// Applying is the only outcome that carries a deploy id, so a caller can follow the apply up
    /// only in this state.
    /// </summary>
    public static CloudRunApplyResult Applying(string deployId) => new(CloudRunApplyStatus.Applying, DeployId: deployId);
    public static CloudRunApplyResult Rejected(string detail) => new(CloudRunApplyStatus.Rejected, Detail: detail);
}

/// <summary>A runtime-config patch (fields null = leave as-is).</summary>
public sealed record RuntimeConfigPatch(
    int? MemoryMb = null,
    int? TimeoutS = null,
    int? MaxConcurrency = null,
    IReadOnlyList<CloudRunEnvEntry>? Env = null);

/// <summary>
/// One function env value for a patch: a plain value, or a Secret Manager
/// reference (<paramref name="SecretName"/> set → rendered as a valueFrom secret ref).
/// </summary>
public sealed record CloudRunEnvEntry(
    string Name,
    string? Value = null,
    string? SecretName = null)
{
    /// <summary>
    /// Only SecretName decides this. An entry with both Value and SecretName set still counts as a
    /// secret, and an entry with neither counts as a plain value.
    /// </summary>
    public bool IsSecret => SecretName is not null;
}
