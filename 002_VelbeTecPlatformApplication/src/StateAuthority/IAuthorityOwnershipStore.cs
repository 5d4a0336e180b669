namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>
/// Application-owned tenancy store for one coordination generation: current holder,
/// derived generation, heartbeat time, expiry, and monotonic epoch for everything
/// under one domain.
///
/// The domain application speaks to this interface; an implementation makes every
/// accepted change one atomic compare-and-swap on the generation so disconnected
/// partitions cannot both own the same domain at once.
///
/// Protocol: <see cref="ObserveAsync"/> returns no tuple until a prior holder's
/// lease is past its expiry horizon. The caller asks the carrier to fence that
/// prior epoch and receive its confirmation **before** <see cref="TryAcquireAsync"/>
/// may advance the epoch. A lease that has merely aged past its interval is not
/// immediately gone — it may be a fresh holder whose heartbeat is late — so silent
/// takeover would let two writers seal the same epoch.
/// </summary>
public interface IAuthorityOwnershipStore
{
    /// <summary>
    /// Atomically ensure exactly one coordination row exists, then read the current
    /// generation. Exactly ONE caller creates the row; every loser gets the same
    /// existing generation.
    /// </summary>
    Task<OwnershipTuple> ObserveAsync(string domain, CancellationToken ct);

    /// <summary>
    /// One atomic compare-against-<paramref name="observed"/> step. Returns the
    /// tuple WE now own when the generation is still the one the caller observed,
    /// or null when any concurrent writer advanced it. A caller that observed
    /// "free" must re-observe before trying again, so two replicas cannot both
    /// win with equal numbers.
    /// </summary>
    Task<OwnershipTuple> TryAcquireAsync(
        string domain, OwnershipTuple observed, string owner, CancellationToken ct);

    /// <summary>
    /// Heartbeat this generation's lease. Null means our tuple is no longer the
    /// current one: the caller must stop acknowledging confirmations at once.
    /// </summary>
    Task<OwnershipTuple> TryRenewAsync(
        string domain, OwnershipTuple held, CancellationToken ct);

    /// <summary>Voluntarily give the lease back. True when our generation was the
    /// one held and is now released.</summary>
    Task<bool> TryReleaseAsync(string domain, OwnershipTuple held, CancellationToken ct);

    /// <summary>
    /// Clean shutdown: release AND atomically publish the outgoing holder's
    /// carried-revision snapshot with an explicit successor claim. Returns false
    /// when the generation is no longer ours.
    /// </summary>
    Task<bool> TryHandOverAsync(
        string domain, OwnershipTuple held, AuthorityHandover handover,
        CancellationToken ct);

    /// <summary>The most recent decoded handover, or null if none was written.</summary>
    Task<AuthorityHandoverRecord> LastHandoverAsync(string domain, CancellationToken ct);

    /// <summary>
    /// Quarantined entries for one domain, at most limit of them. The list is read-only, so entries
    /// cannot be settled through it.
    /// </summary>
    Task<IReadOnlyList<AuthorityQuarantineEntry>> ListQuarantineAsync(
        string domain, int limit, CancellationToken ct);

    /// <summary>
    /// Carry entries for the CURRENTLY held generation. The implementation checks
    /// that exact tuple inside the reading transaction and atomically marks the
    /// handover claimed; a mismatch returns an empty list.
    /// </summary>
    Task<IReadOnlyList<AuthorityCarriedEntry>> ListCarriedAsync(
        string domain, CancellationToken ct);

    /// <summary>
    /// Settle carried rows from the currently held generation. Removal is compare
    /// against the exact entry normalized from that ownership row; backup-only
    /// snapshots are ignored.
    /// </summary>
    Task SettleCarriedAsync(
        string domain,
        IReadOnlyList<AuthorityCarriedEntry> applied,
        IReadOnlyList<(AuthorityCarriedEntry Entry, string Reason)> refused,
        CancellationToken ct);
}
