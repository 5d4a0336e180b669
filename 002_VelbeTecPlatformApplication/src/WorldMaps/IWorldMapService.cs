using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Application.WorldMaps;

/// <summary>Result of publishing a map.</summary>
public sealed record WorldMapPutOutcome(WorldMapDto Map, bool Created);

/// <summary>
/// World-map use cases: publish (which flips the env map), list, describe with live slot status,
/// and delete. FunctionId is the game-server button, resolved through its slug.
/// </summary>
public interface IWorldMapService
{
    /// <summary>The env's live maps (one per game server carrying a slug).</summary>
    Task<IReadOnlyList<WorldMapDto>> ListAsync(string projectId, string env, CancellationToken ct);

    /// <summary>The revision-stamped description the map page draws; null when no map is published.</summary>
    Task<WorldMapDto?> GetAsync(string projectId, string env, string functionId, CancellationToken ct);

    /// <summary>Validate, normalize, publish (always a new revision); an equal-hash no-op responds
    /// with the current map and Created=false.</summary>
    Task<WorldMapPutOutcome> PutAsync(string projectId, string env, string functionId, WorldMapPutRequest request, OperatorRef uploadedBy, CancellationToken ct);

    /// <summary>Remove the game server's map and release its world slots. False when there was no map.</summary>
    Task<bool> DeleteAsync(string projectId, string env, string functionId, CancellationToken ct);
}
