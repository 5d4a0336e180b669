/*
 * Declares the machine-pool operations keyed by project, environment, executor slug and pop, plus
 * a record that changes a pool's desired size by a signed delta. Reads cover consumption,
 * inventory, a single pool, its machines and a machine's startup environment. Every write takes an
 * OperatorRef naming who acted. Pool-level writes also take an optional ifMatch, while
 * machine-level operations address one machine by id inside the pool's four-part key.
 */
namespace VelbeTec.Platform.Application.Provisioning;

using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Domain.Provisioning;

/// <summary>Per-project/environment/executor/pop machine-pool facts and desired-state writes</summary>
public interface IMachinePoolService
{
    /// <summary>
    /// Both from and to are nullable, so a caller may leave either end of the consumption window
    /// unset.
    /// </summary>
    Task<MachinePoolConsumptionDto> GetConsumptionAsync(string projectId, string env, string executorSlug, string pop,
        DateTime? from, DateTime? to, CancellationToken ct);

    /// <summary>Operator inventory for one environment.</summary>
    Task<IReadOnlyList<MachinePoolDto>> ListAsync(string projectId, string env, CancellationToken ct);
    /// <summary>
    /// Narrower than ListAsync: it returns only the pools under one executor slug, with no pop
    /// filter.
    /// </summary>
    Task<IReadOnlyList<MachinePoolDto>> ListForExecutorAsync(string projectId, string env, string executorSlug, CancellationToken ct);
    /// <summary>
    /// Addresses exactly one pool by the full project, env, executor slug and pop key.
    /// </summary>
    Task<MachinePoolDto> GetAsync(string projectId, string env, string executorSlug, string pop, CancellationToken ct);
    /// <summary>
    /// The ifMatch argument may be null. The result is a MachinePoolPutOutcome rather than the
    /// MachinePoolDto that GetAsync returns.
    /// </summary>
    Task<MachinePoolPutOutcome> PutAsync(string projectId, string env, string executorSlug, string pop,
        MachinePoolPutRequest req, OperatorRef updatedBy, string? ifMatch, CancellationToken ct);
    /// <summary>
    /// Takes the same nullable ifMatch as PutAsync but returns nothing.
    /// </summary>
    Task DestroyAsync(string projectId, string env, string executorSlug, string pop, OperatorRef destroyedBy,
        string? ifMatch, CancellationToken ct);
    /// <summary>
    /// Lists the machines of the single pool named by the four-part key.
    /// </summary>
    Task<IReadOnlyList<PoolMachineDto>> ListMachinesAsync(string projectId, string env, string executorSlug,
        string pop, CancellationToken ct);
    /// <summary>Ask the machine to let its current owner complete, then land Drained. Returns the transited row.</summary>
    Task<PoolMachineDto> DrainMachineAsync(string projectId, string env, string executorSlug, string pop,
        string machineId, OperatorRef drainedBy, CancellationToken ct);
    /// <summary>Startup environment material of one machine.</summary>
    Task<MachineStartupEnvironmentDto> GetStartupEnvironmentAsync(
        string projectId,
        string env,
        string executorSlug,
        string pop,
        string machineId,
        OperatorRef requestedBy,
        CancellationToken ct);
    /// <summary>
    /// Like DrainMachineAsync, it names one machine by machineId within the pool's key and returns
    /// that machine's row after the change.
    /// </summary>
    Task<PoolMachineDto> ReleaseMachineAsync(string projectId, string env, string executorSlug, string pop,
        string machineId, OperatorRef releasedBy, CancellationToken ct);
    /// <summary>
    /// Has the same shape as ReleaseMachineAsync, taking the pool key and machineId and returning
    /// the resulting row.
    /// </summary>
    Task<PoolMachineDto> RemoveMachineAsync(string projectId, string env, string executorSlug, string pop,
        string machineId, OperatorRef removedBy, CancellationToken ct);
    /// <summary>Attach a provider-owned machine to the pool.</summary>
    Task<PoolMachineDto> AttachMachineAsync(string projectId, string env, string executorSlug, string pop,
        string machineId, string providerMachineId, OperatorRef attachedBy, CancellationToken ct);
}

/// <summary>Change a pool's desired size by <see cref="ByDelta"/> machines (<c>+N</c> / <c>-N</c>).</summary>
public sealed record GrowPoolRequest(int ByDelta);
