namespace VelbeTec.Platform.Domain.Functions;

using VelbeTec.Platform.Domain.Common;

/// <summary>One recorded run of a function on a replica.</summary>
public class Invocation : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string RunId { get; set; } = string.Empty;
    public string FunctionId { get; set; } = string.Empty;
    public string ReplicaId { get; set; } = string.Empty;
    public string Region { get; set; } = string.Empty;
    public string TriggerType { get; set; } = string.Empty;
    public string? TriggerSource { get; set; }
    public string Status { get; set; } = string.Empty;
    public DateTime StartedAt { get; set; }
    public int DurationMs { get; set; }
    public bool ColdStart { get; set; }
    public string? Error { get; set; }
    public string? InputJson { get; set; }
    public string? OutputJson { get; set; }
}
