namespace VelbeTec.Platform.Application.Provisioning;
using VelbeTec.Platform.Domain.Provisioning;

/// <summary>Answers whether a drained pool's owner has finished tearing down. A drained pool is reaped only
/// once this is true.</summary>
public interface IMachinePoolOwnerLookup
{
    /// <summary>True when the pool's owner is absent or no longer eligible to hold it.</summary>
    Task<bool> OwnerGoneAsync(MachinePool pool, CancellationToken ct);
}
