/*
 * Defines four project-scoped runtime records: a player known by external id, a score posted
 * through a function, a player session tied to a function, and one function's call to another,
 * each inheriting Entity and keyed by ProjectId.
 */
namespace VelbeTec.Platform.Domain.PlatformRuntime;

public class RuntimePlayer : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string ExternalId { get; set; } = string.Empty;
    public string? DisplayName { get; set; }
    /// <summary>
    /// Both timestamps are set at construction from separate UtcNow reads, so a new player starts
    /// with first and last seen at about the same instant.
    /// </summary>
    public DateTime FirstSeenAt { get; set; } = DateTime.UtcNow;
    public DateTime LastSeenAt { get; set; } = DateTime.UtcNow;
}

public class RuntimeScore : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string FunctionId { get; set; } = string.Empty;
    public string PlayerId { get; set; } = string.Empty;
    public long Score { get; set; }
    public DateTime RecordedAt { get; set; } = DateTime.UtcNow;
    public string? MetadataJson { get; set; }
    public string? IdempotencyKey { get; set; }
}

public class RuntimeSession : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string FunctionId { get; set; } = string.Empty;
    public string PlayerId { get; set; } = string.Empty;
    public string Token { get; set; } = string.Empty;
    public DateTime IssuedAt { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// The default is eight hours after construction, e.g. an object built at 10:00 UTC expires at
    /// 18:00 UTC unless the caller assigns another value.
    /// </summary>
    public DateTime ExpiresAt { get; set; } = DateTime.UtcNow.AddHours(8);
    public string? DisplayName { get; set; }
    public DateTime? RevokedAt { get; set; }
}

public class FunctionInvocation : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string FunctionId { get; set; } = string.Empty;
    public string CallerFunctionId { get; set; } = string.Empty;
    /// <summary>
    /// Until the caller sets Status, Error and DurationMs, a new invocation reads as "ok" with a
    /// zero duration.
    /// </summary>
    public string Status { get; set; } = "ok";
    public DateTime CalledAt { get; set; } = DateTime.UtcNow;
    public int DurationMs { get; set; }
    public string? Error { get; set; }
}
