using VelbeTec.Platform.Domain.Common;
using VelbeTec.Platform.Domain.Provisioning;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// What counts as a machine and a started process *inside a pool's own terms* — the shared definitions the pool
/// services route, count, and reconcile by.
/// </summary>
public static class MachinePoolPlacement
{
    /// <summary>The full sentence for "this machine is live inside this pool" — and for nothing else, anywhere.</summary>
    public static bool IsEligible(PoolMachine machine, MachinePool pool)
        => string.Equals(machine.PoolId, pool.Id, StringComparison.Ordinal) && machine.State == "in_rotation";

    /// <summary>Whether a machine's adopted image is the pin this pool declares — version *and* digest.</summary>
    public static bool HoldsPoolVersion(PoolMachine machine, MachinePool pool)
        => string.Equals(machine.ImageVersion, pool.ImageVersion, StringComparison.Ordinal)
           && ImageRefs.DigestsAgree(machine.ImageDigest, pool.ImageDigest);

    /// <summary>Whether a process runs the pin this pool declares — version *and* digest.</summary>
    public static bool RunsPoolVersion(MachineProcess process, MachinePool pool)
        => string.Equals(process.ImageVersion, pool.ImageVersion, StringComparison.Ordinal)
           && ImageRefs.DigestsAgree(process.ImageDigest, pool.ImageDigest);
}
