using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Functions;

public class CloudFunction : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "dev";
    public string Name { get; set; } = string.Empty;
    public string? Slug { get; set; }
    public string Description { get; set; } = string.Empty;
    public string? Kind { get; set; }
    public string Runtime { get; set; } = string.Empty;
    public string? Language { get; set; }
    public string? RuntimeUrl { get; set; }
    public string? CloudRunService { get; set; }
    public string Status { get; set; } = "live";
    public string Auth { get; set; } = "player";
    public string? DeployedEnv { get; set; }
    /// <summary>none | pending | deploying | error | deleted (contract DeployStatus).</summary>
    public string? DeployStatus { get; set; }
    public string? CurrentBuildId { get; set; }
    /// <summary>
    /// All three execute flags start true, so a new function is callable from client, server and
    /// backend until one is cleared.
    /// </summary>
    public bool ExecuteClient { get; set; } = true;
    public bool ExecuteServer { get; set; } = true;
    public bool ExecuteBackend { get; set; } = true;
    /// <summary>
    /// These property defaults (256 MB) differ from the CloudRunDefaults values (512 MB for
    /// non-game kinds). A bare new CloudFunction does not carry the per-kind sizing unless a caller
    /// applies Resolve.
    /// </summary>
    public int MemoryMb { get; set; } = 256;
    public int TimeoutS { get; set; } = 60;
    public int MaxConcurrency { get; set; } = 80;
    /// <summary>
    /// Scaling and ScalingDefaults are separate instances. Editing one must not be assumed to
    /// change the other.
    /// </summary>
    public ScalingSpec Scaling { get; set; } = new();
    /// <summary>Studio-owned default scaling template (CR0.6). Create seeds both
    /// <see cref="Scaling"/> and this; Add/Remove Instances updates only Scaling.</summary>
    public ScalingSpec ScalingDefaults { get; set; } = new();
    /// <summary>Where the function's process runs (contract HostingMode): native
    /// (platform runtime serves HTTP) or container (Cloud Run executes the
    /// artifact's container command). Container resource limits, and GPUs (G10.13),
    /// are gated by the artifact's platform_compatibility.</summary>
    public string? HostingMode { get; set; }
    public ICollection<FunctionTrigger> Triggers { get; set; } = [];
    public ICollection<SecretBinding> Secrets { get; set; } = [];
    public ICollection<EnvVar> EnvVars { get; set; } = [];
    public List<FunctionErrorAggregate> TopErrors { get; set; } = [];
    public ICollection<AlertRule> Alerts { get; set; } = [];
    /// <summary>Effective locally-verified runtime target, or null without an
    /// active override — attribution-only (FR-13/FC-2), never deploy gating.
    /// Resolved in one batched pass from the project's LocalOverride collection.</summary>
    public LocalOverride? LocalOverride { get; set; }
    /// <summary>1:1 with <see cref="CurrentBuildId"/> — the artifact projection the
    /// console marks <c>#current</c>/<c>#pending</c> against (contract FunctionVersion).</summary>
    public VersionRef? CurrentVersion { get; set; }
    /// <summary>
    /// Starts as an empty list, not null, so readers can enumerate without a null check.
    /// </summary>
    public List<string> Versions { get; set; } = [];
    public FunctionMetrics? Metrics24h { get; set; }
    /// <summary>Best-effort app excerpt for Portal context (<=4000 chars in projections).</summary>
    public string? CodePreview { get; set; }
    public bool Deprecated { get; set; }
    public string? DeprecationNote { get; set; }

    // matchmaking-programmable-foundation RC6 — MANIFEST/config mirror for room-type functions.
    // studio-cli still writes the live RoomConfiguration via PUT; these mirror whatever it puts
    // (and the manifest at deploy time) so the Functions console read model doesn't re-GET per row
    // and so the close-then-switch invariant (maxRooms transition WHILE enabled → 400
    // max_rooms_requires_close_first) can be enforced manifest-side.
    public bool MatchmakingEnabled { get; set; }
    /// <summary>
    /// Each mirror field is null when the manifest or PUT left it unset, so a null here does not
    /// mean zero.
    /// </summary>
    public int? MatchmakingCapacity { get; set; }
    public int? MatchmakingReservationTtlSeconds { get; set; }
    public int? MatchmakingRoomLifetimeSeconds { get; set; }
    public int? MatchmakingRoomIdleTimeoutSeconds { get; set; }
    public int? MatchmakingMaxRooms { get; set; }

    /// <summary>Where this function's bundle dispatches execution — demux key for would-be duration
    /// records and bills-correctly's cloud-vs-external split (docs/usage-and-cost-visibility.md).
    /// cloud-run (every kind except game_server) | studio-external | platform-pooled. A function's
    /// process also still has a HostingMode (native|container).
    /// NEVER defaulted to cloud-run for a platform_pooled game_server: null is genuinely ambiguous until
    /// a manifest/config read happens (RC6.2's platform-pooled room config projection) — docs/usage-and-cost-visibility.md.</summary>
    public string? ExecutorRun { get; set; }
}
