namespace VelbeTec.Platform.Domain.Organization;

/// <summary>One entry of the org's audit log: who did what to which target, when, and in which context.</summary>
public class AuditEvent
{
    public string Id { get; set; } = string.Empty;
    public string OrgId { get; set; } = string.Empty;
    public string? UserId { get; set; }
    public string? UserName { get; set; }
    public string Action { get; set; } = string.Empty;
    public string Target { get; set; } = string.Empty;
    /// <summary>JSON text of the action's details.</summary>
    public string? Detail { get; set; }
    public DateTime At { get; set; }
    public AuditContext? Context { get; set; }
}
