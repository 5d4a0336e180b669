namespace VelbeTec.Platform.Domain.Analytics;

using VelbeTec.Platform.Domain.Common;

/// <summary>One ingested analytics event (env-scoped); <c>Id</c> is the event id.</summary>
public class AnalyticsEvent : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public DateTime EventTime { get; set; }
    public DateTime IngestedAt { get; set; }
    public string EventType { get; set; } = string.Empty;
    public string Channel { get; set; } = string.Empty;
    public List<string> Tag { get; set; } = new();
    public string Region { get; set; } = string.Empty;
    public EventPublisher Publisher { get; set; } = new();
    public string VelbetecId { get; set; } = string.Empty;
    public string SessionId { get; set; } = string.Empty;
    public string DevicePlatform { get; set; } = string.Empty;
    public Dictionary<string, object> Payload { get; set; } = new();
    public List<string> RedactionsApplied { get; set; } = new();
}
