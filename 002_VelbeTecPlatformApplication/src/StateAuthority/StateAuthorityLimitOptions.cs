using System;

namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>
/// Raw limit configuration, exactly as it is written in configuration. Every value is nullable because the
/// binder may leave any of them absent, and an absent value is an error, not a default in disguise: the time
/// limits and the capacities are sized together against the real cadence and the real database, so no single
/// default could serve every deployment.
/// </summary>
public sealed class StateAuthorityLimitOptions
{
    /// <summary>
    /// How long a retry session lasts before the authority fails it. There is no default.
    /// </summary>
    public TimeSpan? RetrySessionDuration { get; set; }

    /// <summary>The most mutating operations one session accepts before it fails.</summary>
    public int? MaxOperationsPerSession { get; set; }

    /// <summary>The most sessions the authority holds at once.</summary>
    public int? MaxRegistryEntries { get; set; }

    /// <summary>The most changed records the authority holds awaiting a save.</summary>
    public int? MaxDirtyObjects { get; set; }

    /// <summary>The most records the authority holds in memory, dirty or clean.</summary>
    public int? MaxCachedObjects { get; set; }

    /// <summary>
    /// How long a save of a record waits before trying it again, when the database did not take it.
    /// There is no default: it is sized together with <see cref="DurableWriteTimeout"/> against sustained
    /// write throughput, which no single system-wide default could represent.
    /// </summary>
    public TimeSpan? PersistRetryDelay { get; set; }

    /// <summary>
    /// How long the write behind a single record may take before the attempt restarts. It must be positive
    /// and there is no default.
    /// </summary>
    public TimeSpan? DurableWriteTimeout { get; set; }
}
