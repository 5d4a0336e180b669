/*
 * Plain data classes for analytics: forwarders that send events to outside services, their
 * per-event-type rules, retry and batching settings, 24-hour metrics and parked dead-letter
 * batches, plus cloned dashboards and retention tiers. The project-scoped types carry a ProjectId
 * string. Rules and dead-letter batches point back to their forwarder through a ForwarderId
 * string, while Forwarder also holds its rules in Rules. No type here has behaviour, so each
 * default below is only the value a new instance starts with.
 */
namespace VelbeTec.Platform.Domain.Analytics;

using VelbeTec.Platform.Domain.Common;

public class EventPublisher
{
    public string Module { get; set; } = string.Empty;
    public string? InstanceId { get; set; }
    public string? IdentityId { get; set; }
}

/// <summary>Event forwarder – entity (env-scoped, DG-6, CO-002 §104-§127).</summary>
public class Forwarder : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty; // 'datadog' | 'amplitude' | 'webhook'
    public string Name { get; set; } = string.Empty;
    public string Env { get; set; } = "prod"; // 'prod' | 'sandbox' (DG-6)
    public string Status { get; set; } = "live"; // 'live' | 'degraded' | 'failing' | 'disabled'
    public bool Enabled { get; set; } = true;
    public string Emoji { get; set; } = string.Empty;
    public string? Region { get; set; }
    public string Endpoint { get; set; } = string.Empty;
    public string AuthSecretRef { get; set; } = string.Empty;
    public ICollection<ForwarderRule> Rules { get; set; } = new List<ForwarderRule>();
    /// <summary>
    /// BatchWaitMs is in milliseconds by its name, so the default of 1000 is one second.
    /// </summary>
    public int BatchSize { get; set; } = 100;
    public int BatchWaitMs { get; set; } = 1000;
    public double Sampling { get; set; } = 1.0;
    /// <summary>
    /// Retry is created along with the object, so it is non-null on a new forwarder and starts at 5
    /// attempts with exponential backoff.
    /// </summary>
    public RetrySpec Retry { get; set; } = new();
    /// <summary>
    /// Metrics24h is null until metrics are assigned, so readers must check it.
    /// </summary>
    public ForwarderMetrics? Metrics24h { get; set; }
    public DateTime? DisabledAt { get; set; }
    public string? DisabledBy { get; set; }
    public string? DisabledNote { get; set; }
}

public class ForwarderRule : Entity
{
    public string ForwarderId { get; set; } = string.Empty;
    public string EventType { get; set; } = "*";
    public string DstName { get; set; } = string.Empty;
    /// <summary>
    /// Unlike Rules on Forwarder, Mapping starts null rather than empty, so readers must null-check
    /// it.
    /// </summary>
    public List<MappingEntry>? Mapping { get; set; }
    public bool Enabled { get; set; } = true;
}

public class RetrySpec
{
    public int MaxAttempts { get; set; } = 5;
    public string Backoff { get; set; } = "exponential";
}

public class ForwarderMetrics
{
    public long Sent { get; set; }
    public long Failed { get; set; }
    public int DlqDepth { get; set; }
    public int P95LatencyMs { get; set; }
    public List<int> Spark24h { get; set; } = new();
}

public class ForwarderDlqBatch : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string ForwarderId { get; set; } = string.Empty;
    /// <summary>
    /// ParkedAt has no initialiser, so it is DateTime.MinValue until set, unlike CreatedAt from
    /// Entity.
    /// </summary>
    public DateTime ParkedAt { get; set; }
    public int EventCount { get; set; }
    public string LastError { get; set; } = string.Empty;
    public int RetryCount { get; set; }
}

/// <summary>Saved analytics view (CO-002 §225-§243) - clone shared dashboard.</summary>
public class AnalyticsClonedDashboard : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string ClonedFrom { get; set; } = string.Empty;
    public string ClonedBy { get; set; } = string.Empty;
    public Dictionary<string, object> Filters { get; set; } = new();
    public string? Description { get; set; }
    public bool IsShared { get; set; }
}

/// <summary>Retention tier configuration (CO-002 §306-§318).</summary>
public class RetentionConfig : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Tier { get; set; } = "indie";
    public int HotDays { get; set; } = 30;
    /// <summary>
    /// WarmDays and ColdDays start at 0, so a new config has only its 30 hot days.
    /// </summary>
    public int WarmDays { get; set; }
    public int ColdDays { get; set; }
}
