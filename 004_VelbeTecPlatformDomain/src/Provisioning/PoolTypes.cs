namespace VelbeTec.Platform.Domain.Provisioning;

/// <summary>Desired state for a project+env (design: <c>machine-pools/design.md §1</c>).</summary>
public sealed class MachinePool : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "dev";

    /// <summary>Provider key; an untyped join onto the <c>machine-pool-provider</c> seam (design: <c>machine-pools/design.md §7.1</c>).</summary>
    public string Provider { get; set; } = string.Empty;

    /// <summary>
    /// With RoomsPerMachine this sets the create floor against Tariff. For example, 4 machines × 25
    /// rooms = 100 meets a 100 tariff but not 200.
    /// </summary>
    public int DesiredSize { get; set; }
    public int RoomsPerMachine { get; set; }
    public string MachineType { get; set; } = string.Empty;

    /// <summary>Copied onto each <c>StudioMachine.executorSlug</c> for the "executor authorized?" answer (AuthZ, out of scope).</summary>
    public string ExecutorSlug { get; set; } = string.Empty;

    /// <summary>Overrides Cloud Run's <c>PS_MACHINE_IMAGE</c> default (design: <c>machine-pools/design.md §7.2</c>).</summary>
    public string ImageVersion { get; set; } = string.Empty;

    public string ImageDigest { get; set; } = string.Empty;
    public string Region { get; set; } = string.Empty;
    public string Pop { get; set; } = string.Empty;

    /// <summary>The contracted tariff — how many dedicated-server rooms the pool may run. Feeds both the
    /// <c>desired_size × rooms_per_machine &gt;= tariff</c> create floor and the pool-managed sellable capacity.
    ///
    /// Zero means "not set" and resolves to the entry tariff. <see cref="MachinePoolTariffs.Promote"/> applies a due
    /// <see cref="PendingTariff"/> to this field.</summary>
    public int Tariff { get; set; }

    /// <summary>A tariff change requested mid-cycle, waiting for <see cref="PendingTariffEffectiveFrom"/>. Null when nothing
    /// is queued.</summary>
    public int? PendingTariff { get; set; }

    /// <summary>When <see cref="PendingTariff"/> takes effect — the 1st of the next UTC month, 00:00.</summary>
    public System.DateTime? PendingTariffEffectiveFrom { get; set; }

    /// <summary><c>converging</c> | <c>converged</c> | <c>converged_suboptimal</c> | <c>drifting</c> | <c>misconfigured</c> | <c>backoff</c> | <c>blocked</c> (design: <c>machine-pools/design.md §1</c>).</summary>
    public string Phase { get; set; } = "converging";

    /// <summary>
    /// Holds a PoolErrors key, matched by ordinal string comparison.
    /// </summary>
    public string? LastError { get; set; }

    /// <summary>Incremented on every edit that changes the desired shape.</summary>
    public int Version { get; set; }

    /// <summary>
    /// This is free text for display. Do not use it as an identity when checking permissions.
    /// </summary>
    public string? UpdatedBy { get; set; } // operator email — not an AuthZ actorId or a game playerId
}

/// <summary>One VM under a pool (design: <c>machine-pools/design.md §1</c>).</summary>
public sealed class PoolMachine : VelbeTec.Platform.Domain.Common.Entity
{
    public string PoolId { get; set; } = string.Empty;
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "dev";

    /// <summary>Provider id. Null until provisioned (design: <c>machine-pools/design.md §10.1</c>).</summary>
    public string? ProviderMachineId { get; set; }

    /// <summary>
    /// A MachineStates value, set from the literal "requested" here. Move it only along
    /// MachineStates.CanTransition; CanTransition returns false for any state it does not list.
    /// </summary>
    public string State { get; set; } = "requested";

    /// <summary>The pool's <c>Version</c> at request time, so a later edit can be told apart.</summary>
    public int PoolVersion { get; set; }

    public string ImageVersion { get; set; } = string.Empty;
    public string ImageDigest { get; set; } = string.Empty;

    /// <summary>A <see cref="PoolErrors"/> key when this machine died (design: <c>machine-pools/design.md §9</c>).</summary>
    public string? LastError { get; set; }

    public DateTime RequestedAt { get; set; }
    public DateTime? BootingAt { get; set; }
    public DateTime? ReadyAt { get; set; }
    public DateTime? InRotationAt { get; set; }
    public DateTime? DrainingAt { get; set; }
    public DateTime? DeadAt { get; set; }
    /// <summary>
    /// Set when the uplink drops, alongside the uplink_lost error key. It is distinct from
    /// UplinkSeenAt, which tracks the last activity.
    /// </summary>
    public DateTime? UplinkLostAt { get; set; }

    /// <summary>Last projected activity on the machine's WSS (design: <c>machine-pools/design.md §3.1</c>).</summary>
    public DateTime? UplinkSeenAt { get; set; }

    /// <summary>When the manager last projected this <see cref="PoolMachine"/> into the game's owned partition (design: <c>rooms-and-machines/design.md §1</c>).</summary>
    public DateTime? ProcessesReportedAt { get; set; }

    /// <summary>The most recent startup report per phase this machine has delivered (design: <c>machine-pools/design.md §3.1 step 8</c>).</summary>
    public List<MachineStartupReport> StartupReports { get; set; } = [];

    /// <summary>In-flight deployments projected into the game's owned partition (design: <c>rooms-and-machines/design.md §1</c>).</summary>
    public List<MachineProcess> Processes { get; set; } = [];
}

/// <summary>One in-flight deployment on a machine, projected into the game's owned partition (design: <c>rooms-and-machines/design.md §1</c>).</summary>
public sealed class MachineProcess
{
    public string DeploymentId { get; set; } = string.Empty;

    /// <summary>Null for a capacity deployment — one with no assigned room name.</summary>
    public string? RoomName { get; set; }

    /// <summary>
    /// The full image reference is kept next to the version and digest so the exact build that ran
    /// can be recovered.
    /// </summary>
    public string ImageRef { get; set; } = string.Empty;
    public string ImageVersion { get; set; } = string.Empty;
    public string ImageDigest { get; set; } = string.Empty;
}

/// <summary>The <c>phase</c> values a machine's startup report takes (design: <c>machine-pools/design.md §3.1 step 8</c>).</summary>
public static class StartupPhases
{
    public const string Firewall = "firewall";
    public const string Docker = "docker";
    public const string ImagePull = "image_pull";
    public const string ContainerStart = "container_start";
    public const string Inspect = "inspect";
    public const string Tls = "tls";

    /// <summary>
    /// Inspect is left out on purpose: the machine does not send it. IsReportedByTheMachine rejects
    /// it.
    /// </summary>
    public static readonly string[] ReportedByTheMachine = [Firewall, Docker, ImagePull, ContainerStart, Tls];
    public static bool IsReportedByTheMachine(string? phase) => phase is not null && Array.IndexOf(ReportedByTheMachine, phase) >= 0;
}

/// <summary>The <c>status</c> values a startup report and a machine turnup event each take (design: <c>machine-pools/design.md §3.1 step 8</c>).</summary>
public static class StartupStatuses
{
    public const string Ok = "ok";
    public const string Failed = "failed";

    /// <summary>
    /// Observed is not reportable. IsReportable accepts only ok and failed, so a startup report
    /// never carries this value.
    /// </summary>
    public const string Observed = "observed";

    public static bool IsReportable(string status) => status is Ok or Failed;
}

/// <summary>New ids for pools and machines.</summary>
public static class PoolIds
{
    /// <summary>
    /// Each id is the prefix plus 26 generated characters, so pool and machine ids can be told
    /// apart by their prefix.
    /// </summary>
    public static string NewPoolId() => Common.Ids.New("pool", 26);

    public static string NewMachineId() => Common.Ids.New("mch", 26);
}
