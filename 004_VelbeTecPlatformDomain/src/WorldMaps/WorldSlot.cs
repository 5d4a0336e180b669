using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.WorldMaps;

/// <summary>
/// One server's slot in a world, for a project environment, an executor slug and a server id. It
/// records the slot's chunks, revision, pop, room name, launch start time and last error.
/// </summary>
public sealed class WorldSlot : Entity, IProjectScoped
{
    /// <summary>
    /// Joins the four parts with colons in a fixed order. The parts "p1", "dev", "ex" and "s2" give
    /// "p1:dev:ex:s2".
    /// </summary>
    public static string IdOf(string projectId, string env, string executorSlug, string serverId) =>
        $"{projectId}:{env}:{executorSlug}:{serverId}";

    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "dev";
    public string ExecutorSlug { get; set; } = string.Empty;
    public string ServerId { get; set; } = string.Empty;
    public string Shape { get; set; } = string.Empty;
    public List<string> Chunks { get; set; } = new();
    public int Revision { get; set; }
    public string? Pop { get; set; }
    public string? RoomName { get; set; }
    public DateTime? LaunchStartedAt { get; set; }
    public string? LastError { get; set; }
    public int Version { get; set; }
}
