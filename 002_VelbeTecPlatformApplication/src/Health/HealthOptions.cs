namespace VelbeTec.Platform.Application.Health;

/// <summary>
/// Configuration for the global health monitor (platform.md § Global health monitoring,
/// contract.md § Health Monitoring Contract). Bound from the shared platform config
/// <c>Health</c> section; defaults here so the platform runs with just the shared table.
/// </summary>
public sealed class HealthOptions
{
    /// <summary>Config section key.</summary>
    public const string Section = "Health";

    /// <summary>Default and lower bound for the measurement cadence.</summary>
    public const int MinCadenceSeconds = 30;

    /// <summary>Upper bound for the measurement cadence.</summary>
    public const int MaxCadenceSeconds = 300;

    /// <summary>Bucket width for delayed durable gap fill (contract.md §16.21, §16.29).</summary>
    public const int MinuteBucketSeconds = 60;

    /// <summary>
    /// Master switch for the threshold cold-path persistence (contract.md §16.18.5) and
    /// the delayed durable gap fill (§16.21). Sampling and the live view always run when
    /// <see cref="Enabled"/> is true and a slot is due; this flag only gates what is
    /// written to <c>dbo.HealthProbe</c>.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>Measurement cadence in seconds, clamped by the monitor to 30–300 (contract.md §16.21). Default 30.</summary>
    public int CadenceSeconds { get; set; } = MinCadenceSeconds;

    /// <summary>
    /// Optional logical pop identifier stamped on every health row (contract.md §16.26).
    /// Empty (default) means the platform authors no PoP: rows record <c>NULL</c> and a
    /// reader supplies the label. Set it only when one shared monitor observes multiple
    /// real pops and must tag its own writes; never fabricate a region default.
    /// </summary>
    public string Pop { get; set; } = string.Empty;

    /// <summary>Client-perceived CPU threshold (% used) above which a successful connect is yellow (contract.md §16.18.5). Default 80.</summary>
    public double CpuYellowThresholdPct { get; set; } = 80;

    /// <summary>Seconds with no usable component signal after which a pop is red. Default 180.</summary>
    public int RedAfterSeconds { get; set; } = 180;

    /// <summary>
    /// How long a last-known row above the <c>Normal</c> sample per dimension
    /// (<c>dbo.HealthLatest.Severity</c>) persists before it is retired (ADR-024). Default 24h.
    /// Retirement removes a one-off heavy spike (for example one full ingest run) rather than
    /// carrying it forever; a dimension that stops appearing on probes also counts as absent here.
    /// </summary>
    public int RetireAfterSeconds { get; set; } = 86400;

    /// <summary>
    /// Soft threshold for the SLOW warning log on the foreground connect-probe path
    /// (platform.md § Connect probe; ADR-027). A successful connect that takes at least this long
    /// is counted as slow and sustained slow times escalate the verdict — but the probe result
    /// itself is never rejected for being slow. Positive, default 1000 ms.
    /// </summary>
    public int SlowCheckMs { get; set; } = 1000;

    /// <summary>Supabase-bound reachability probe interval; clamped into 1–60 seconds.</summary>
    public int TransportHeartbeatSeconds { get; set; } = 15;

    /// <summary>Interval for the structural one-branch-per-shard runtime probe (ADR-038).</summary>
    public int FunctionsRuntimeProbeIntervalSeconds { get; set; } = MaxCadenceSeconds;

    /// <summary>Per-branch runtime probe timeout in milliseconds.</summary>
    public int FunctionsRuntimeProbeTimeoutMs { get; set; } = 3000;

    /// <summary>
    /// Total active-branch samples per runtime probe pass. Upstream one-branch-per-shard
    /// grouping remains primary; the value is clamped into 1-25 (including explicit slugs).
    /// </summary>
    public int FunctionsRuntimeProbeTargets { get; set; } = 3;

    /// <summary>Comma-separated runtime probe branch overrides. Empty means automatic shard sampling.</summary>
    public string FunctionsRuntimeProbeSlugs { get; set; } = string.Empty;

    /// <summary>
    /// Master switch for the Functions-runtime branch probe (ADR-038). Independent of the
    /// health monitor's cadence — the probe runs on its own interval.
    /// </summary>
    public bool FunctionsRuntimeProbeEnabled { get; set; } = true;

    /// <summary>Slow-check threshold as a time span (at least 1 ms).</summary>
    public TimeSpan SlowCheck => TimeSpan.FromMilliseconds(Math.Max(1, SlowCheckMs));

    /// <summary>Cadence for Supabase-bound reachability probes with overlap prevention.</summary>
    public TimeSpan TransportHeartbeatInterval => TimeSpan.FromSeconds(
        Math.Clamp(TransportHeartbeatSeconds, 1, MinuteBucketSeconds));

    /// <summary>Age after which absence of a heartbeat raises a transport-red staleness alert.</summary>
    public TimeSpan TransportHeartbeatStale => TransportHeartbeatInterval * 3;

    /// <summary>Cadence clamped into bounds.</summary>
    public int EffectiveCadenceSeconds => Math.Clamp(CadenceSeconds, MinCadenceSeconds, MaxCadenceSeconds);

    /// <summary>Red threshold guaranteed to at least the cadence plus one bucket so a pop is never red on a single missing slot.</summary>
    public int EffectiveRedAfterSeconds => Math.Max(RedAfterSeconds, EffectiveCadenceSeconds + MinuteBucketSeconds);

    /// <summary>Effective runtime-probe interval clamped to 30s–1h (ADR-038: default 5 min).</summary>
    public TimeSpan FunctionsRuntimeProbeInterval => TimeSpan.FromSeconds(
        Math.Clamp(FunctionsRuntimeProbeIntervalSeconds, MinCadenceSeconds, 3600));

    /// <summary>Effective runtime-probe timeout clamped to 250ms–15s.</summary>
    public TimeSpan FunctionsRuntimeProbeTimeout => TimeSpan.FromMilliseconds(
        Math.Clamp(FunctionsRuntimeProbeTimeoutMs, 250, 15000));

    /// <summary>Effective active-branch samples clamped to the 1-25 total-sample bound.</summary>
    public int EffectiveFunctionsRuntimeProbeTargets => Math.Clamp(FunctionsRuntimeProbeTargets, 1, 25);

    /// <summary>
    /// Parsed, trimmed, case-insensitively de-duplicated branch overrides. Empty means
    /// automatic structural sampling over the UPSTREAM declared-shard authority.
    /// </summary>
    public IReadOnlyList<string> FunctionsRuntimeProbeSlugList =>
        FunctionsRuntimeProbeSlugs
            .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

    /// <summary>Buckets to gap-fill per tick: the cadence divided by the bucket width, rounded up (contract.md §16.21). At the ≤60s cadence bound this is 1.</summary>
    public int GapFillCoverageMinutes => Math.Max(
        1,
        (int)Math.Ceiling(EffectiveCadenceSeconds / (double)MinuteBucketSeconds));
}
