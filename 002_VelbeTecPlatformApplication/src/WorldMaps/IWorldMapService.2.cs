using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Application.WorldMaps;

/// <summary>
/// The world-map surface: reads, admin ingest, and delete of an executor's map.
/// </summary>
public interface IWorldMapService
{
    /// <summary>
    /// Every world map in one project environment.
    /// </summary>
    Task<IReadOnlyList<WorldMapDto>> ListAsync(
        string projectId, string env, CancellationToken ct);

    /// <summary>
    /// Null when that executor has no map.
    /// </summary>
    Task<WorldMapDto?> GetAsync(
        string projectId, string env, string functionId, CancellationToken ct);

    /// <summary>
    /// Admin ingest of a map; uploadedBy names the operator who uploaded it.
    /// </summary>
    Task<WorldMapPutOutcome> PutAsync(
        string projectId, string env, string functionId,
        WorldMapPutRequest request, OperatorRef uploadedBy, CancellationToken ct);

    /// <summary>Delete the executor's current map; false when none exists.</summary>
    Task<bool> DeleteAsync(
        string projectId, string env, string functionId, CancellationToken ct);
}
