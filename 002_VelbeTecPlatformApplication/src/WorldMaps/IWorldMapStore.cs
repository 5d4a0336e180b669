using VelbeTec.Platform.Domain.WorldMaps;

namespace VelbeTec.Platform.Application.WorldMaps;

/// <summary>
/// Persistence port for world maps, keyed by (projectId, env, executor slug)
/// — exactly one current map per executor.
/// </summary>
public interface IWorldMapStore
{
    /// <summary>Exact current-map lookup by (projectId, env, executor slug).</summary>
    Task<WorldMap?> GetCurrentAsync(string projectId, string env, string executorSlug, CancellationToken ct);

    /// <summary>True when inserted; false when a map for the same (project, env,
    /// executor slug) already exists.</summary>
    Task<bool> TryInsertAsync(WorldMap map, CancellationToken ct);

    /// <summary>
    /// Every CURRENT map across all environments.
    /// </summary>
    Task<IReadOnlyList<WorldMap>> ListCurrentAsync(CancellationToken ct);

    /// <summary>Every current map in one environment.</summary>
    Task<IReadOnlyList<WorldMap>> ListCurrentForEnvAsync(string projectId, string env, CancellationToken ct);

    /// <summary>Delete one executor's current map; returns rows deleted (0 or 1).</summary>
    Task<int> DeleteAsync(string projectId, string env, string executorSlug, CancellationToken ct);

    /// <summary>Delete every current map in one environment; returns rows deleted.</summary>
    Task<int> DeleteForEnvAsync(string projectId, string env, CancellationToken ct);
}
