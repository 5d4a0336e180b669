using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Functions;

/// <summary>Trigger of a function. Polymorphic on
/// <see cref="Type"/> — HTTP triggers use Method/Path/Visibility/CORS/RateLimit,
/// cron triggers use Cron/Timezone/CatchUp/TimeoutS.</summary>
public class FunctionTrigger : Entity
{
    /// <summary>
    /// One row covers every trigger type; only the fields of the group matching Type are
    /// meaningful, the rest stay null.
    /// </summary>
    public string FunctionId { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;       // http | event | rpc | cron
    public bool Enabled { get; set; } = true;

    // http
    public string? Method { get; set; }
    public string? Path { get; set; }
    public string? Visibility { get; set; }
    public string? Cors { get; set; }
    public string? RateLimit { get; set; }
    public string? Auth { get; set; }

    // event
    public string? Channel { get; set; }
    public string? Filter { get; set; }
    public string? Delivery { get; set; }
    public int? Concurrency { get; set; }
    public RetryPolicy? Retry { get; set; }
    public DlqInfo? Dlq { get; set; }

    // rpc
    public string? RpcMethod { get; set; }
    public string? Signature { get; set; }

    // cron
    public string? Cron { get; set; }
    public string? Timezone { get; set; }
    public string? CatchUp { get; set; }
    public int? TimeoutS { get; set; }
    /// <summary>
    /// Last and next fire times, status and duration are observed cron run state, not manifest
    /// input.
    /// </summary>
    public DateTime? LastFireAt { get; set; }
    public string? LastFireStatus { get; set; }
    public double? LastFireDurationS { get; set; }
    public DateTime? NextFireAt { get; set; }

    // db
    /// <summary>Source data entity the trigger subscribes to (e.g. "character").</summary>
    public string? Entity { get; set; }
    /// <summary>Field filter for <c>change</c> triggers.</summary>
    public List<string>? Fields { get; set; }
    /// <summary>Write ops that fire the trigger — any of create/update/delete.</summary>
    public List<string>? Ops { get; set; }
}
