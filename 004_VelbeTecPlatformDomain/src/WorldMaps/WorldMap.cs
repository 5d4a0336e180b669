/*
 * Describes a world map for one project environment and executor slug, with dev as the default
 * environment. Chunks list their neighbours by id, and server groups each hold a list of chunk ids
 * and an optional pop. A content hash and a revision number go with the map.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.WorldMaps;

public sealed class WorldMap : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "dev";
    public string ExecutorSlug { get; set; } = string.Empty;
    public string ContentHash { get; set; } = string.Empty;
    public List<WorldChunk> Chunks { get; set; } = new();
    public List<WorldServerGroup> Servers { get; set; } = new();
    public string? FunctionId { get; set; }
    public int Revision { get; set; }
    public string? UploadedBy { get; set; }
}

public sealed class WorldChunk
{
    public string Id { get; set; } = string.Empty;
    public List<string> Neighbours { get; set; } = new();
}

public sealed class WorldServerGroup
{
    public string Id { get; set; } = string.Empty;
    public List<string> Chunks { get; set; } = new();
    public string? Pop { get; set; }
}
