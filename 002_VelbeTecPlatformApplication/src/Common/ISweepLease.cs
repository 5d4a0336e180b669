namespace VelbeTec.Platform.Application.Common;

/// <summary>
/// Lease for recurring background sweeps: owner plus an expiry time.
/// Non-blocking — an instance that fails to acquire simply sits the pass out.
/// </summary>
public interface ISweepLease
{
    /// <summary>
    /// False means this instance skips the pass. now comes from the caller, not the lease.
    /// </summary>
    Task<bool> TryAcquireAsync(string name, string owner, TimeSpan ttl, DateTime now, CancellationToken ct);
}
