using VelbeTec.Platform.Domain.Provisioning;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// The fair-share CONSUMPTION algebra (BB): how much worker compute a machine's life consumed
/// — the window-CLIPPED interval a machine was present (booting through dead, BH). One
/// definition shared by the cost page's attributed-hours rows and the config-size
/// recommendation's span estimate, so the admin's projection and the cost page's per-config
/// hours can never drift apart. The hour value is deterministic (<c>Math.Round</c> to
/// 0.0001 h, half to even); independent roundings still sum only approximately to a total.
/// </summary>
public static class MachineConsumption
{
    /// <summary>
    /// The part of one machine's life inside <paramref name="from"/>..<paramref name="to"/>: booting
    /// (BH) through dead (or through <paramref name="to"/> while still alive), clipped to the
    /// window, in hours. A machine that never booted consumed nothing. Zero means the life falls
    /// entirely outside the window.
    /// </summary>
    public static (DateTime? BillingStart, DateTime? BillingEnd, double BillableHours) BillableWithin(
        PoolMachine machine, DateTime from, DateTime to)
    {
        // A machine with no BootingAt returns null bounds, not a zero-length interval at the
        // window edge.
        if (machine.BootingAt is not { } booting)
            return (null, null, 0);
        // A machine that is still alive counts up to the window end.
        var end = machine.DeadAt ?? to;
        // The bounds are clipped to the window: the later of boot and from, and the earlier of end
        // and to.
        var start = booting > from ? booting : from;
        var stop = end < to ? end : to;
        // A life wholly before or after the window gives stop <= start, and so does death exactly
        // at from. Both return zero, never a negative span.
        if (stop <= start)
            return (null, null, 0);
        // Each machine is rounded on its own. For example, 1 h 30 min 20 s is 1.50555… h, which
        // becomes 1.5056.
        return (start, stop, Math.Round((stop - start).TotalHours, 4));
    }

    /// <summary>Sum of billable hours for a set of machines over the window.</summary>
    public static double TotalHours(IEnumerable<PoolMachine> machines, DateTime from, DateTime to)
        => Math.Round(machines.Sum(m => BillableWithin(m, from, to).BillableHours), 4);
}
