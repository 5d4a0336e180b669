/*
 * Holds one project-scoped log entry about a player, with optional actor, detail, IP and an open
 * Extra dictionary for context.
 */
namespace VelbeTec.Platform.Domain.Players;

public class PlayerEvent : VelbeTec.Platform.Domain.Common.Entity, VelbeTec.Platform.Domain.Common.IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;

    /// <summary>The playerId this event is about.</summary>
    public string Target { get; set; } = string.Empty;

    public string Action { get; set; } = string.Empty;
    public string? ActorId { get; set; }
    public string? Detail { get; set; }
    public string? Ip { get; set; }
    public Dictionary<string, object?>? Extra { get; set; }
    /// <summary>
    /// Defaults to construction time in UTC.
    /// </summary>
    public DateTime At { get; set; } = DateTime.UtcNow;
}
