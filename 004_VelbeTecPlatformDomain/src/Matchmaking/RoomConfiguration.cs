using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Matchmaking;

/// <summary>A versioned room-type rule set bound to HostingMode=room game_server function (RC0).
/// FunctionId+FunctionSlug keep it (rule 5) independent of any matchmaker. Capacity is the hard
/// ceiling max_players. Constants are contract-mirrored (docs/matchmaking-programmable-foundation).
/// </summary>
public sealed class RoomConfiguration : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "dev";
    public string FunctionId { get; set; } = string.Empty;
    public string FunctionSlug { get; set; } = string.Empty;
    /// <summary>
    /// Capacity is the hard player ceiling. Version increments per rule-set change so readers can
    /// detect staleness.
    /// </summary>
    public int Capacity { get; set; }
    public int ReservationTtlSeconds { get; set; }
    public int RoomLifetimeSeconds { get; set; }
    /// <summary>
    /// This is nullable, unlike the other timings. Null means no idle timeout is set.
    /// </summary>
    public int? RoomIdleTimeoutSeconds { get; set; }
    public int MaxRooms { get; set; }
    public int Version { get; set; }
    public string? UpdatedBy { get; set; }
}
