using VelbeTec.Platform.Domain.WorldMaps;

namespace VelbeTec.Platform.Application.WorldMaps;

/// <summary>
/// Persistence port for discrete world slots — occupancy rows keyed by
/// (project, env, executorSlug, configId).
/// </summary>
public interface IWorldSlotStore
{
    /// <summary>Every occupancy row for one executor.</summary>
    Task<IReadOnlyList<WorldSlot>> ListAsync(
        string projectId, string env, string executorSlug, CancellationToken ct);

    /// <summary>True when inserted; false when the config already has a row.</summary>
    Task<bool> TryInsertAsync(WorldSlot slot, CancellationToken ct);

    /// <summary>
    /// Version-fenced update — true only when the row matched the expected
    /// version (it was not concurrently applied).
    /// </summary>
    Task<bool> TryReplaceAsync(WorldSlot slot, int expectedVersion, CancellationToken ct);

    /// <summary>Version-fenced delete; true only when the row matched.</summary>
    Task<bool> TryDeleteAsync(string slotId, int expectedVersion, CancellationToken ct);

    /// <summary>Remove every occupancy row for one executor; returns rows deleted.</summary>
    Task<int> DeleteForExecutorAsync(string projectId, string env, string executorSlug, CancellationToken ct);

    /// <summary>Remove every occupancy row in one environment; returns rows deleted.</summary>
    Task<int> DeleteForEnvAsync(string projectId, string env, CancellationToken ct);
}
