using System;

namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>
/// Configuration for the state authority. <see cref="System.Threading.Channels.BoundedChannelOptions.FullMode"/>
/// is deliberately not configurable: the authority only ever produces database saves, and a database save
/// cannot be dropped, so any other mode would lose writes.
/// </summary>
public sealed class StateAuthorityOptions
{
    /// <summary>
    /// Limits bind from this section's Limits child, which is the path StateAuthorityLimits writes
    /// into its error messages. Renaming this section means changing that prefix too.
    /// </summary>
    public const string SectionName = "StateAuthority";

    /// <summary>
    /// The Domain property starts as this same value but spells it as its own literal, so the two
    /// must be kept equal.
    /// </summary>
    public const string DefaultDomain = "monolith";

    /// <summary>
    /// Whether owner-mode processes and standby processes participate.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>
    /// The authority domain this process authorises for, read as one value.
    /// </summary>
    public string Domain { get; set; } = "monolith";

    /// <summary>
    /// How long one acquisition or renewal stays valid, in the coordinator's time. There is no default:
    /// it is sized against <see cref="SafetyMargin"/>, <see cref="ClockRateError"/> and
    /// <see cref="RenewInterval"/> together.
    /// </summary>
    public TimeSpan? OwnerValidity { get; set; }

    /// <summary>
    /// How long a successor stands off after this process went quiet, held on the coordinator's time.
    /// There is no default for the same reason as <see cref="OwnerValidity"/>.
    /// </summary>
    public TimeSpan? TakeoverWait { get; set; }

    /// <summary>
    /// The guaranteed gap between "everything the last owner did is durable" and the instant a successor
    /// may begin writing. The owner stops admitting writes <see cref="OwnerValidity"/> after its last
    /// successful renewal; the successor waits <see cref="TakeoverWait"/>. The gap between those two
    /// instants is this margin, and it must absorb transaction latency, jitter and renewal-loop
    /// processing delay. No default, like every other limit.
    /// </summary>
    public TimeSpan? SafetyMargin { get; set; }

    /// <summary>
    /// The relative rate error allowed between the coordinator's clock and this process's monotonic clock,
    /// for example 0.0001 for 100 ppm. No default, like every other limit.
    /// </summary>
    public double? ClockRateError { get; set; }

    /// <summary>
    /// How often an owner renews, on its own monotonic clock. No default either.
    /// </summary>
    public TimeSpan? RenewInterval { get; set; }

    /// <summary>
    /// How long one attempt to reach the coordinator may take before it is treated as failed.
    /// </summary>
    public TimeSpan? CoordinatorTimeout { get; set; }

    /// <summary>
    /// The longest shutdown will wait for already-admitted operations to finish before stopping anyway.
    /// A null value means <see cref="DefaultShutdownDrainTimeout"/>.
    /// </summary>
    public TimeSpan? ShutdownDrainTimeout { get; set; }

    /// <summary>The effective drain ceiling, applying the default for an unset value.</summary>
    public TimeSpan ShutdownDrain => ShutdownDrainTimeout ?? DefaultShutdownDrainTimeout;

    /// <summary>
    /// ShutdownDrain uses this whenever ShutdownDrainTimeout is null, so an unset value waits up to
    /// 8 s for admitted operations.
    /// </summary>
    public static readonly TimeSpan DefaultShutdownDrainTimeout = TimeSpan.FromSeconds(8);

    /// <summary>
    /// This is the upper bound for the drain ceiling, and the 8 s default lies well within it.
    /// </summary>
    public static readonly TimeSpan MaxShutdownDrainTimeout = TimeSpan.FromSeconds(60);

    /// <summary>
    /// The session, memory and persistence limits, bound from <c>StateAuthority:Limits</c>. There is no
    /// default for any of them. Registration refuses to start without a complete, consistent set.
    /// </summary>
    public StateAuthorityLimitOptions Limits { get; set; } = new();
}
