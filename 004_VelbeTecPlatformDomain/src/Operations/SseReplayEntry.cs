using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Operations;

/// <summary>A durable Server-Sent Events replay record. Live notifications fan out
/// through memory; replay lets a reconnecting client recover events missed while
/// disconnected (doc-007 task A5).</summary>
public class SseReplayEntry : Entity
{
    public DateTime Ts { get; set; }
    public string StreamKey { get; set; } = string.Empty;
    /// <summary>
    /// Replay looks entries up by StreamKey and event id. PayloadJson defaults to an empty JSON
    /// object, so it still parses when nothing was stored.
    /// </summary>
    public string LastEventId { get; set; } = string.Empty;
    public string PayloadJson { get; set; } = "{}";
}
