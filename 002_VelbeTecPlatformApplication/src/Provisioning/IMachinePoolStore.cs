namespace VelbeTec.Platform.Application.Provisioning;

using VelbeTec.Platform.Domain.Provisioning;

/// <summary>CRUD over machine_pools. Optimistic concurrency via the doc's rev.</summary>
public interface IMachinePoolStore
{
    /// <summary>
    /// A pool is addressed by project, env, executor and pop here, or by its id through GetAsync.
    /// Both return null when the pool is absent.
    /// </summary>
    Task<MachinePool?> FindAsync(string projectId, string env, string executorSlug, string pop, CancellationToken ct);
    Task<IReadOnlyList<MachinePool>> ListForExecutorAsync(string projectId, string env, string executorSlug, CancellationToken ct);
    /// <summary>
    /// Env-wide: a superset of ListForExecutorAsync for the same project and env.
    /// </summary>
    Task<IReadOnlyList<MachinePool>> ListForEnvAsync(string projectId, string env, CancellationToken ct);
    /// <summary>Read a pool by its id.</summary>
    Task<MachinePool?> GetAsync(string poolId, CancellationToken ct);
    /// <summary>Every pool.</summary>
    Task<IReadOnlyList<MachinePool>> ListAllAsync(CancellationToken ct);
    /// <summary>Insert a new pool.</summary>
    Task InsertAsync(MachinePool pool, CancellationToken ct);
    /// <summary>Replace the whole doc. Returns false if the rev precondition fails.</summary>
    Task<bool> ReplaceAsync(MachinePool pool, CancellationToken ct);
    /// <summary>Set the pool's phase and last error.</summary>
    Task<bool> SetPhaseAsync(string poolId, string phase, string? lastError, DateTime at, CancellationToken ct);
    /// <summary>Record an operator shrink as one conditional write. Returns false when the pool is missing or
    /// another write beat this one.</summary>
    Task<bool> TryShrinkDesiredSizeAsync(string poolId, string updatedBy, DateTime at, CancellationToken ct);
    /// <summary>Move the pool's desired tariff. False means missing or raced.</summary>
    Task<bool> PromoteTariffAsync(string poolId, int tariff, DateTime now, CancellationToken ct);
    /// <summary>Pin the pool's server-code image version and digest. False means the row is missing or raced.</summary>
    Task<bool> PinImageDigestAsync(string poolId, string imageVersion, string? imageDigest, CancellationToken ct);
    /// <summary>Backfill the desired tariff on pools that have none. Returns how many rows were stamped.</summary>
    Task<int> BackfillTariffAsync(int tariff, CancellationToken ct);
    /// <summary>Delete the pool doc. Returns false when the pool was already gone.</summary>
    Task<bool> DeleteAsync(string poolId, CancellationToken ct);
}
