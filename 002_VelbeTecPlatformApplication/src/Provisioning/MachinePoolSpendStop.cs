/*
 * Stops machine-pool spending in a project, an environment or one game server, and refuses deletes
 * that would leave a pool billing. ScopeAsync picks the pools, LiveMachinesAsync counts their live
 * machines, and each public method combines three actions: shrinking desired size to zero, moving
 * the pool to phase "destroying", and throwing a conflict that lists the pools through
 * BillablePool.Describe. The cluster's retirement mode is read on each use and decides whether the
 * platform may mark pools for destruction itself. StopAsync and RetireAsync return the pools that
 * still bill under manual retirement, while the Ensure and Release methods throw instead.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Domain.Provisioning;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Ausgabenstopp für Instance-Pools: schrumpft Pools per CAS-Ersetzung auf
/// <c>desired_size</c> 0, gibt sie zur Zerstörung frei und weist Löschungen
/// ab, solange ein Pool noch Maschinen hält oder will.
/// </summary>
public sealed class MachinePoolSpendStop
{
    private readonly IMachinePoolStore _pools;
    private readonly IPoolMachineStore _machines;
    private readonly IClusterProvisioningSource _cluster;
    private readonly Func<DateTime> _now;

    public MachinePoolSpendStop(
        IMachinePoolStore pools,
        IPoolMachineStore machines,
        IClusterProvisioningSource cluster,
        Func<DateTime>? now = null)
    {
        _pools = pools;
        _machines = machines;
        _cluster = cluster;
        // The default clock is DateTime.UtcNow, and the clock stamps every UpdatedAt and phase
        // change this class writes.
        _now = now ?? (static () => DateTime.UtcNow);
    }

    /// <summary>
    /// Ob die Plattform Instanzen selbst löschen darf — nur unter
    /// <c>automatic</c>.
    /// </summary>
    private bool MayDestroy =>
        _cluster.MachineRetirement == MachineRetirementMode.Automatic;

    /// <inheritdoc cref="IMachinePoolSpendStop.StopAsync"/>
    public async Task<IReadOnlyList<BillablePool>> StopAsync(string projectId, string env, CancellationToken ct)
    {
        // The shrink happens in either retirement mode, but under automatic nothing is returned,
        // even for pools that still have live machines.
        var billable = new List<BillablePool>();
        foreach (var pool in await ScopeAsync(projectId, env, executorSlug: null, ct).ConfigureAwait(false))
        {
            await ShrinkToZeroAsync(pool, ct).ConfigureAwait(false);
            // The live count is taken after the shrink, so a just-shrunk pool still reports every
            // machine that has not yet left a live state.
            var live = await LiveMachinesAsync(pool, ct).ConfigureAwait(false);
            // Under `manual` the shrink is all the platform can do here; the
            // operator destroys the remaining machines.
            if (!MayDestroy && live > 0) billable.Add(Billable(pool, live));
        }
        return billable;
    }

    /// <inheritdoc cref="IMachinePoolSpendStop.RetireAsync"/>
    public async Task<IReadOnlyList<BillablePool>> RetireAsync(
        string projectId, string env, string executorSlug, CancellationToken ct)
    {
        var billable = new List<BillablePool>();
        foreach (var pool in await ScopeAsync(projectId, env, executorSlug, ct).ConfigureAwait(false))
        {
            // Under manual retirement with live machines, the pool is only shrunk and reported;
            // for example, 3 live machines give desired_size 0 and a returned entry with 3. In
            // every other case, including manual with 0 live, the pool moves to destroying.
            var live = await LiveMachinesAsync(pool, ct).ConfigureAwait(false);
            if (!MayDestroy && live > 0)
            {
                await ShrinkToZeroAsync(pool, ct).ConfigureAwait(false);
                billable.Add(Billable(pool, live));
            }
            else if (pool.Phase != "destroying")
            {
                await _pools.SetPhaseAsync(pool.Id, "destroying", null, _now(), ct).ConfigureAwait(false);
            }
        }
        return billable;
    }

    /// <inheritdoc cref="IMachinePoolSpendStop.ReleaseForDeletedGameServerAsync"/>
    public async Task ReleaseForDeletedGameServerAsync(
        string projectId, string env, string executorSlug, CancellationToken ct)
    {
        // The same list feeds both the conflict check and the release loop, so pools are listed
        // only once.
        var scoped = await ScopeAsync(projectId, env, executorSlug, ct).ConfigureAwait(false);

        // The pool is addressed through this game server; once the row is
        // gone nothing resolves it. So while a pool still holds or wants
        // machines the delete is refused.
        var residual = new List<BillablePool>();
        foreach (var pool in scoped)
        {
            var live = await LiveMachinesAsync(pool, ct).ConfigureAwait(false);
            // && binds tighter than ||, so a pool blocks if it has any live machine, or if it is
            // not destroying and wants more than 0. For example, a destroying pool with desired 2
            // and 0 live does not block.
            if (live > 0 || pool.Phase != "destroying" && pool.DesiredSize > 0)
                residual.Add(Billable(pool, live));
        }
        // The throw comes before any phase change, so a refused delete leaves every pool as it
        // was; only when none is residual are the remaining pools marked destroying.
        if (residual.Count > 0)
            throw DomainException.Conflict(
                "conflict",
                $"Game server '{executorSlug}' still has a machine pool in env '{env}' that holds or wants machines: " +
                $"{string.Join(", ", residual.Select(b => b.Describe()))}. " +
                "Deleting it would leave the pool running and billing " +
                "with no game server to address it through. Destroy the pool first " +
                "(DELETE the pool, or set desired_size 0 and wait until every machine is gone), " +
                "then delete the game server.");

        // Released: the reconciler works the pool down, destroying its
        // machines.
        foreach (var pool in scoped
                     .Where(p => p.Phase != "destroying"))
            await _pools.SetPhaseAsync(pool.Id, "destroying", null, _now(), ct).ConfigureAwait(false);
    }

    /// <inheritdoc cref="IMachinePoolSpendStop.EnsureProjectReleasableAsync"/>
    public async Task EnsureProjectReleasableAsync(string projectId, string projectName, CancellationToken ct)
    {
        // A null env makes ScopeAsync cover every pool of the project across all environments.
        var blocking = await BlockingAsync(projectId, env: null, ct).ConfigureAwait(false);
        if (blocking.Count > 0)
            throw DomainException.Conflict(
                "conflict",
                $"Project '{projectName}' still has machine pools that hold or want machines: " +
                $"{string.Join(", ", blocking.Select(b => b.Describe()))}. " +
                "Deleting it would leave the pools running and " +
                "billing with no project to address them through. Destroy the pools first " +
                "(DELETE each pool, or set desired_size 0 and wait until every machine is gone), " +
                "then delete the project.");
    }

    /// <inheritdoc cref="IMachinePoolSpendStop.EnsureEnvReleasableAsync"/>
    public async Task EnsureEnvReleasableAsync(string projectId, string env, CancellationToken ct)
    {
        var blocking = await BlockingAsync(projectId, env, ct).ConfigureAwait(false);
        if (blocking.Count > 0)
            throw DomainException.Conflict(
                "conflict",
                $"Environment '{env}' still has machine pools that hold or want machines: " +
                $"{string.Join(", ", blocking.Select(b => b.Describe()))}. " +
                "Deleting it would leave the pools running and " +
                "billing with no environment to address them through. Destroy the pools first " +
                "(DELETE each pool, or set desired_size 0 and wait until every machine is gone), " +
                "then delete the environment.");
    }

    /// <summary>
    /// Unlike StopAsync and RetireAsync, this check ignores the retirement mode and only reads; it
    /// never shrinks or changes a phase.
    /// </summary>
    private async Task<List<BillablePool>> BlockingAsync(string projectId, string? env, CancellationToken ct)
    {
        var blocking = new List<BillablePool>();
        foreach (var pool in await ScopeAsync(projectId, env, executorSlug: null, ct).ConfigureAwait(false))
        {
            var live = await LiveMachinesAsync(pool, ct).ConfigureAwait(false);
            // The same postcondition ReleaseForDeletedGameServerAsync checks.
            if (live > 0 || pool.Phase != "destroying" && pool.DesiredSize > 0)
                blocking.Add(Billable(pool, live));
        }
        return blocking;
    }

    /// <summary>
    /// With a null env the executor slug is ignored and all pools are filtered by project in
    /// memory; with an env set, the slug chooses between the env's pools and one executor's pools.
    /// </summary>
    private async Task<IReadOnlyList<MachinePool>> ScopeAsync(
        string projectId, string? env, string? executorSlug, CancellationToken ct) =>
        env is null
            ? (await _pools.ListAllAsync(ct).ConfigureAwait(false))
                .Where(p => p.ProjectId == projectId)
                .ToList()
            : executorSlug is null
                // Ohne Slug alle Pools des Envs, nicht nur die eines Game Servers.
                ? await _pools.ListForEnvAsync(projectId, env, ct).ConfigureAwait(false)
                : await _pools.ListForExecutorAsync(projectId, env, executorSlug, ct).ConfigureAwait(false);

    private async Task ShrinkToZeroAsync(MachinePool pool, CancellationToken ct)
    {
        // A pool that is already destroying or at zero is left unwritten, so repeated stops cause
        // no replace.
        if (pool.Phase == "destroying" || pool.DesiredSize == 0) return;
        pool.DesiredSize = 0;
        // The version is raised on the same object that is handed to ReplaceAsync; callers then
        // see DesiredSize 0 on it.
        pool.Version += 1;
        pool.UpdatedBy = null;   // the platform, not an operator edit
        pool.UpdatedAt = _now();
        // CAS replace.
        await _pools.ReplaceAsync(pool, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Only machines whose state passes MachineStates.IsLive count; desired size plays no part.
    /// </summary>
    private async Task<int> LiveMachinesAsync(MachinePool pool, CancellationToken ct) =>
        (await _machines.ListForPoolAsync(pool.Id, ct).ConfigureAwait(false))
        .Count(m => MachineStates.IsLive(m.State));

    /// <summary>
    /// Pop is copied as it is, and Describe leaves it out when it is empty.
    /// </summary>
    private static BillablePool Billable(MachinePool pool, int live) =>
        new(pool.Id, pool.Env, pool.ExecutorSlug, pool.Pop, live);
}
