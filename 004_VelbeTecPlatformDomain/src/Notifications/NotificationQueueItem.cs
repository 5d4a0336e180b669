using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Notifications;

/// <summary>Transactional outbox row (NP3.7) + hidden-retry flag (NP3.13). A
/// retry increments Attempts instead of creating a duplicate row, so it never
/// appears as a visible delivery item.</summary>
public class NotificationQueueItem : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = string.Empty;
    public string PayloadKind { get; set; } = "deployment";
    public string Producer { get; set; } = string.Empty;
    public string Payload { get; set; } = "{}";
    /// <summary>pending | delivering | delivered | failed</summary>
    public string Status { get; set; } = "pending";
    /// <summary>
    /// Retries bump this counter on the same row. Counting rows per payload would undercount
    /// attempts.
    /// </summary>
    public int Attempts { get; set; }
    public string? LastError { get; set; }
}
