using VelbeTec.Platform.Domain.Provisioning;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Host-exclusivity helpers for the machine pools. A provider host carries exactly one live claim
/// across the whole project — bare capacity and standing pools alike — so a host is bought once no
/// matter how many pools (or the bare pool) want it.
/// </summary>
public static class PoolMachineClaims
{
    /// <summary>
    /// The live claim on provider host <paramref name="providerMachineId"/> as seen by any pool OTHER THAN
    /// <paramref name="exceptPoolId"/> — the pool the caller is trying to claim FROM — or <c>null</c> when the
    /// host is free to take. A claim in the caller's own pool is that pool's business (an
    /// idempotent re-arrival or an instance move), not a clash.
    /// <para>
    /// When the caller is BARE ELASTIC (<paramref name="exceptPoolId"/> = <c>null</c>) the carve-out is empty:
    /// ANY live claim blocks, including one of the caller's own standing pools. The standing pool has pre-bought
    /// this host; a bare scale-up must wait for that idle instance to drain rather than re-claim the same host
    /// (PER-362 §6). Only a caller that IS a pool may be excepted — bare elastic is not one, and always blocks.
    /// </para>
    /// </summary>
    public static async Task<PoolMachine?> FindLiveClaimAsync(
        IPoolMachineStore machines,
        IMachinePoolStore pools,
        string provider,
        string providerMachineId,
        string? exceptPoolId,
        CancellationToken ct)
    {
        // The first row that survives both filters is returned, so when several live claims exist
        // the store's list order decides which one is reported.
        foreach (PoolMachine row in await machines.ListLiveByProviderMachineIdAsync(providerMachineId, ct))
        {
            // A null exceptPoolId skips this filter entirely. Pool ids compare ordinally, so ids
            // differing only in case count as different pools.
            if (exceptPoolId is not null && string.Equals(row.PoolId, exceptPoolId, StringComparison.Ordinal))
            {
                continue;
            }
            // The row's own pool decides whether it is OUR provider's host. A claim whose pool is unknown
            // is treated as occupied rather than free — an orphaned row must not let a pool clobber a host.
            MachinePool? pool = await pools.GetAsync(row.PoolId, ct);
            if (pool is not null && !string.Equals(pool.Provider, provider, StringComparison.Ordinal))
            {
                continue;
            }
            // This is reached for a known pool of this provider or for an unknown pool.
            return row;
        }
        // No rows, or only rows filtered out: the host is free.
        return null;
    }
}
