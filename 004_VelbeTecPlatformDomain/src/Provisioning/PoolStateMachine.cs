namespace VelbeTec.Platform.Domain.Provisioning;

/// <summary>
/// The <c>Machine</c> half of the lifecycle (design: <c>machine-pools/design.md §1</c>). Persisted as plain strings so a
/// new state needs no data migration.
///
/// Transitions enforced here: requested → booting → ready → in_rotation, and any of those → draining → dead. There is no
/// short-circuit to dead — every machine passes through draining.
/// </summary>
public static class MachineStates
{
    public const string Requested = "requested";
    public const string Booting = "booting";
    public const string Ready = "ready";
    public const string InRotation = "in_rotation";
    public const string Draining = "draining";
    public const string Dead = "dead";

    public static readonly string[] All = [Requested, Booting, Ready, InRotation, Draining, Dead];

    /// <summary>
    /// Any pair not listed, including a state to itself or an unknown from-state, returns false.
    /// Dead has no exits, and in_rotation can only move to draining.
    /// </summary>
    public static bool CanTransition(string from, string to) => from switch
    {
        Requested => to is Booting or Draining,
        Booting => to is Ready or Draining,
        Ready => to is InRotation or Draining,
        InRotation => to is Draining,
        Draining => to is Dead,
        _ => false,
    };

    /// <summary>True while a machine still counts toward <c>Pool.desired_size</c> (and toward <c>provisioned_machines</c>).</summary>
    public static bool IsLive(string state) => state != Dead;
}

/// <summary>
/// The tariff and billing-cycle rules (design: <c>machine-pools/design.md §Tariff plans</c>). The pool carries the contracted
/// tariff in Domain rather than a Functions convention, because two slices read it: the create floor (<c>desired_size ×
/// rooms_per_machine ≥ tariff</c>) and the pool-managed sellable capacity.
///
/// A pending change waits until the 1st of the month after the one it was requested in, so a mid-cycle downgrade cannot
/// cut the customer off immediately. <see cref="Promote"/> applies a due one.
/// </summary>
public static class MachinePoolTariffs
{
    /// <summary>
    /// The entry tariff. <c>Pool.tariff</c> defaults here when unset; the platform-key rate limit tiers by the same value, so an
    /// unset pool still resolves identically in both places.
    /// </summary>
    public const int Entry = 25;

    /// <summary>The catalogue the API validates against.</summary>
    public static readonly int[] All = [25, 100, 200, 500];

    /// <summary>
    /// Ordinal exact match, so 0 (the stored "unset" value) is not known even though CurrentOf maps
    /// it to Entry.
    /// </summary>
    public static bool IsKnown(int tariff) => Array.IndexOf(All, tariff) >= 0;

    /// <summary>The 1st of the next UTC month, 00:00 — the earliest instant a pending change may take effect.</summary>
    public static DateTime FirstOfNextMonth(DateTime now) =>
        new DateTime(now.Year, now.Month, 1, 0, 0, 0, DateTimeKind.Utc).AddMonths(1);

    /// <summary>The stored contracted tariff. Zero means the entry tariff.</summary>
    public static int CurrentOf(MachinePool pool)
    {
        // Zero is the stored "unset" value, so a pool saved before any tariff was chosen still
        // resolves to 25.
        return pool.Tariff == 0 ? Entry : pool.Tariff;
    }

    /// <summary>True when a pending change exists and its effective date has arrived.</summary>
    public static bool HasDuePending(MachinePool pool, DateTime now) =>
        pool.PendingTariff is not null
        && pool.PendingTariffEffectiveFrom is { } at
        && at <= now;

    /// <summary>
    /// Applies a due pending change to <see cref="MachinePool.Tariff"/> and clears the pending fields. Idempotent: a pending
    /// change that has not come due is left alone, and one already cleared does nothing.
    /// </summary>
    public static bool Promote(MachinePool pool, DateTime now)
    {
        // Nothing is written unless a change is both queued and due, so calling this on every read
        // or sweep changes nothing extra.
        if (!HasDuePending(pool, now)) return false;
        // The cast is safe here because HasDuePending already checked PendingTariff for null.
        pool.Tariff = (int)pool.PendingTariff!;
        // Both pending fields are cleared together so HasDuePending cannot fire a second time for
        // the same change.
        pool.PendingTariff = null;
        pool.PendingTariffEffectiveFrom = null;
        return true;
    }

    /// <summary>
    /// The tariff for responses: the current value plus the queued change, with a due change applied without writing it.
    /// </summary>
    public static (int Current, int? Pending, DateTime? PendingEffectiveFrom) EffectiveAt(MachinePool pool, DateTime now) =>
        HasDuePending(pool, now)
            ? ((int)pool.PendingTariff!, null, null)
            : (pool.Tariff == 0 ? Entry : pool.Tariff, pool.PendingTariff, pool.PendingTariff is not null ? pool.PendingTariffEffectiveFrom : null);
}
