/*
 * Holds one parked event for a function's event channel, scoped to a project, with its optional
 * trigger, attempt count and last error.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Functions;

/// <summary>Event channel DLQ row.</summary>
public class DlqEvent : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string FunctionId { get; set; } = string.Empty;
    public string? TriggerId { get; set; }
    public string Summary { get; set; } = string.Empty;
    public DateTime When { get; set; }
    public int Attempts { get; set; }
    public string LastError { get; set; } = string.Empty;
}
