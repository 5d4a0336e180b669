namespace VelbeTec.Platform.Application.Provisioning;

using VelbeTec.Platform.Domain.Provisioning;

/// <summary>CRUD over the <c>pool_machines</c> rows that carry each machine's phase, provider handles,
/// launcher processes and startup material.</summary>
public interface IPoolMachineStore
{
    Task InsertAsync(PoolMachine machine, CancellationToken ct);
    /// <summary>
    /// Null when no machine has this id.
    /// </summary>
    Task<PoolMachine?> GetAsync(string machineId, CancellationToken ct);
    Task<IReadOnlyList<PoolMachine>> ListForPoolAsync(string poolId, CancellationToken ct);
    /// <summary>Move a machine from one phase to another, optionally binding its provider id. Returns false when
    /// the transition did not apply.</summary>
    Task<bool> TryTransitionAsync(string machineId, string from, string to, DateTime at, string? providerMachineId,
        CancellationToken ct);
    Task SetLastErrorAsync(string machineId, string lastError, DateTime at, CancellationToken ct);
    Task SetProviderMachineIdAsync(string machineId, string providerMachineId, DateTime at, CancellationToken ct);
    /// <summary>
    /// lostAt is nullable and separate from the write time at.
    /// </summary>
    Task SetUplinkLostAtAsync(string machineId, DateTime? lostAt, DateTime at, CancellationToken ct);
    /// <summary>
    /// Unlike the other setters, this takes no separate write time.
    /// </summary>
    Task SetUplinkSeenAtAsync(string machineId, DateTime seenAt, CancellationToken ct);
    Task SetStartupReportAsync(string machineId, MachineStartupReport report, DateTime at, CancellationToken ct);
    /// <summary>Record the image version the machine's launcher reports.</summary>
    Task SetImageVersionAsync(string machineId, string imageVersion, string? imageDigest, DateTime at,
        CancellationToken ct);
    Task SetProcessesAsync(string machineId, IReadOnlyList<MachineProcess> processes, DateTime at, CancellationToken ct);
    /// <summary>
    /// Conditional write: false means the release did not apply.
    /// </summary>
    Task<bool> TryReleaseAsync(string machineId, string providerMachineId, string? lastError, DateTime at,
        CancellationToken ct);
    Task<bool> TryAttachAsync(string machineId, string providerMachineId, DateTime at, CancellationToken ct);
    /// <summary>
    /// Returns a list, so one provider id may match several live rows.
    /// </summary>
    Task<IReadOnlyList<PoolMachine>> ListLiveByProviderMachineIdAsync(string providerMachineId, CancellationToken ct);
}
