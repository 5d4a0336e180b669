using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System.Collections.Concurrent;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Matchmaking;
using VelbeTec.Platform.Domain.Common;
using VelbeTec.Platform.Domain.Provisioning;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Brings every machine pool in the store to its target: asks each pool's
/// provider what exists under that pool's tag, adopts instances already bought
/// for a requested row, destroys instances nobody — no row, no other pool —
/// claims, advances booting machines the provider has finished with, watches
/// the machines in rotation, expires start-ups that never got there, and ends
/// draining machines by DESTROYING them when — and only when — this cluster's
/// machine-retirement mode is <see cref="MachineRetirementMode.Automatic"/>.
/// Purchases back off after failed starts of the pool's version and stop
/// once the retries are exhausted; a pool destroyed in full is deleted with
/// its rows.
///
/// Under the default <see cref="MachineRetirementMode.Manual"/> the same
/// sweep never destroys an instance: a draining machine's rooms close
/// exactly as before, and the instance stays running until a human
/// destroys it at the provider. A pool destroyed in full is still deleted
/// with its rows once the provider lists nothing of it that no other
/// pool's live row claims.
///
/// A failure reconciling one pool is logged and does not stop
/// the others. Converges toward DesiredSize across sweeps; a provider's
/// accept of a purchase is not a machine.
///
/// Ownership: every purchase carries the pool's tag (the pool's own id) and
/// the machine's tag (its machine id). Only instances under a pool's tag and
/// only claims on its own rows decide anything for that pool; a second
/// instance under a machine row's tag destroys with the draining machine; a
/// listed instance no live row holds is destroyed unless another pool holds a
/// live row with that provider id.
/// Where deployment records are kept, a create without the pool's
/// ExecutorSlug is refused.
/// </summary>
public sealed partial class MachinePoolReconciler
{
    private readonly IMachinePoolStore _pools;
    private readonly IPoolMachineStore _machines;
    private readonly IRoomRegistry _rooms;
    private readonly IMachineProviderRegistry _providers;
    private readonly IMachineReachabilityProbe? _reachability;
    private readonly ImageVersionGate? _images;
    private readonly IDeploymentRecordStore? _deployments;
    private readonly ILaunchCredentialIssuer? _credentials;
    private readonly IMachineUplinkPresence? _uplink;
    private readonly IGameServerHostingLookup? _hosting;
    private readonly string? _launcherImageRef;

    /// <summary>
    /// Pins a pool whose version names a build to that build's digest the
    /// first sweep the digest is visible — once, before any purchase.
    /// Best-effort: a refused lookup pins nothing and the sweep proceeds
    /// unpinned.
    /// </summary>
    private async Task PinUnpinnedBuildAsync(MachinePool pool, CancellationToken ct)
    {
        // A pin is attempted only with a gate, no digest yet, a version, an executor slug, and a
        // pool not destroying.
        if (_images is null || !string.IsNullOrEmpty(pool.ImageDigest) ||
            string.IsNullOrWhiteSpace(pool.ImageVersion) || string.IsNullOrWhiteSpace(pool.ExecutorSlug) ||
            pool.Phase == "destroying")
            return;
        try
        {
            var digest = await _images.CurrentDigestAsync(pool.ProjectId, pool.ExecutorSlug, pool.ImageVersion, ct);
            // The in-memory pool is updated only when the store accepted the pin.
            if (string.IsNullOrEmpty(digest) || !await _pools.PinImageDigestAsync(pool.Id, pool.ImageVersion, digest, ct))
                return;
            pool.ImageDigest = digest;
            _logger.LogInformation(
                "pool pinned to the build its version names: pool={PoolId} version={Version} digest={Digest}",
                pool.Id, pool.ImageVersion, digest);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so it ends the sweep instead of being logged as a registry
            // failure.
            throw;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex,
                "pool's build not pinned this sweep, the registry did not answer: pool={PoolId} version={Version}",
                pool.Id, pool.ImageVersion);
        }
    }

    private readonly IMachineDnsRegistrar? _dns;
    private readonly IPoolCertificateStore? _certificates;
    private readonly PoolMachineRoomCloser _roomCloser;
    /// <summary>
    /// Machine ids whose name this process registered. It lives only in memory, so after a restart
    /// every serving machine counts as awaiting its name.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _named = new(StringComparer.Ordinal);

    /// <summary>
    /// Sweeps a pool's process replicas against its machines every run. Optional.
    /// </summary>
    private readonly PoolProcessRollout? _rollout;

    /// <summary>
    /// Looks up whether a pool's owner is gone, so an orphaned pool is
    /// destroyed like any other whose machines are drained. Optional.
    /// </summary>
    private readonly IMachinePoolOwnerLookup? _owners;

    private readonly ILogger _logger;
    private readonly MachinePoolHealthOptions _health;
    /// <summary>
    /// True only under MachineRetirementMode.Automatic. Every destroy in the sweep is gated on it.
    /// </summary>
    private readonly bool _mayDestroy;
    /// <summary>
    /// Entries are never removed, so each id is warned about at most once per process.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte> _keptLogged = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, byte> _claimedLogged = new(StringComparer.Ordinal);

    public MachinePoolReconciler(
        IMachinePoolStore pools,
        IPoolMachineStore machines,
        IRoomRegistry rooms,
        IMachineProviderRegistry providers,
        ILogger<MachinePoolReconciler>? logger = null,
        IMachineReachabilityProbe? reachability = null,
        ImageVersionGate? images = null,
        IDeploymentRecordStore? deployments = null,
        ILaunchCredentialIssuer? credentials = null,
        IMachineUplinkPresence? uplink = null,
        MachinePoolHealthOptions? health = null,
        IGameServerHostingLookup? hosting = null,
        string? launcherImageRef = null,
        IMachineDnsRegistrar? dns = null,
        PoolMachineRoomCloser? roomCloser = null,
        IPoolCertificateStore? certificates = null,
        MachineRetirementMode retirement = MachineRetirementMode.Manual,
        PoolProcessRollout? rollout = null,
        IMachinePoolOwnerLookup? owners = null)
    {
        _pools = pools;
        _machines = machines;
        _rooms = rooms;
        _providers = providers;
        _reachability = reachability;
        _images = images;
        _deployments = deployments;
        _credentials = credentials;
        _uplink = uplink;
        _hosting = hosting;
        _launcherImageRef = launcherImageRef;
        _dns = dns;
        _certificates = certificates;
        _rollout = rollout;
        _owners = owners;
        _roomCloser = roomCloser ?? new PoolMachineRoomCloser(rooms);
        _logger = logger ?? NullLogger<MachinePoolReconciler>.Instance;
        _health = health ?? MachinePoolHealthOptions.Default;
        _mayDestroy = retirement == MachineRetirementMode.Automatic;
    }

    public async Task<int> ReconcileAllAsync(DateTime now, CancellationToken ct)
    {
        var pools = await _pools.ListAllAsync(ct);
        var visited = 0;
        foreach (var pool in pools)
        {
            // Cancellation is checked between pools. It is the one failure that stops the whole
            // sweep.
            ct.ThrowIfCancellationRequested();
            try
            {
                await ReconcilePoolAsync(pool, now, ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex, "machine pool reconcile failed: pool={PoolId} project={ProjectId} env={Env}",
                    pool.Id, pool.ProjectId, pool.Env);
            }

            // Failed pools are counted too, so the result is the number of pools attempted.
            visited++;
        }

        return visited;
    }

    // A pool whose provider has no registration is not something to crash
    // the sweep loop over — the gap is declared on the pool's row and
    // re-tried every sweep.

    public IMachineProvider ResolveProviderOrThrow(MachinePool pool)
        => _providers.Resolve(pool.Provider) ??
           throw DomainException.MachineProviderNotConfigured(pool.Provider);

    /// <summary>
    /// Retires one machine on demand — an operator's destroy. Goes through
    /// the same path as a drained machine every sweep: the provider is called
    /// first and the row is moved out of draining only once the provider no
    /// longer holds the instance, so a refusal keeps the row and is retried
    /// next sweep.
    /// </summary>
    /// <returns>
    /// null unless something was refused (already dead included);
    /// otherwise the refusal reason — "provider_not_configured" when this
    /// cluster names no provider, else the provider's error code — and the
    /// machine STAYS draining. Under <see cref="MachineRetirementMode.Manual"/>
    /// nothing is destroyed: the row dies only once the provider no longer
    /// holds the instance, and otherwise stays draining for the instance to be
    /// reclaimed at the provider.
    /// </returns>
    public async Task<string?> RetireMachineAsync(MachinePool pool, string machineId, DateTime now, CancellationToken ct)
    {
        // The provider is resolved before the row is read. An unconfigured provider is reported
        // even for an unknown machine id.
        var provider = _providers.Resolve(pool.Provider);
        if (provider is null)
            return "provider_not_configured";
        var machine = await _machines.GetAsync(machineId, ct);
        // A missing row or one not draining is no refusal, so the method returns null and does
        // nothing.
        if (machine is null || machine.State != "draining")
            return null;

        // No listing is passed in, so no twin is destroyed here. Under manual retirement the row
        // is kept without an inspection.
        return await FinishDrainingAsync(pool, provider, [machine], null, _mayDestroy, now, ct);
    }

    public async Task ReconcilePoolAsync(MachinePool pool, DateTime now, CancellationToken ct)
    {
        // A tariff whose moment is due becomes the next purchase price, in
        // every phase, before the owner question below.
        if (MachinePoolTariffs.HasDuePending(pool, now))
        {
            // The store is written before the in-memory pool, so the promoted tariff is what this
            // sweep buys at.
            await _pools.PromoteTariffAsync(pool.Id, pool.PendingTariff!.Value, now, ct);
            MachinePoolTariffs.Promote(pool, now);
        }

        // A pool whose game server or project is gone buys nothing more: it
        // is moved to destroying, its machines drain through the same path a
        // drop takes, and the sweep that finds nothing left deletes the pool
        // with its rows. A pool already destroying keeps its drain.
        if (pool.Phase != "destroying" && _owners is not null &&
            await _owners.OwnerGoneAsync(pool, ct))
        {
            _logger.LogWarning(
                "machine pool outlived its game server or project; it buys nothing more and is destroyed: pool={PoolId} project={ProjectId} env={Env} executor={ExecutorSlug}",
                pool.Id, pool.ProjectId, pool.Env, pool.ExecutorSlug);
            // The phase is persisted first and then mirrored in memory. That way the pin step
            // skips this pool and the destroying branch below runs in this same sweep.
            await _pools.SetPhaseAsync(pool.Id, "destroying", null, now, ct);
            pool.Phase = "destroying";
        }

        // A version not yet pinned is pinned to its build's digest here,
        // once, before any purchase below, so a machine booted now pulls the
        // same build a machine booted later will. A destroying pool is not
        // pinned.
        await PinUnpinnedBuildAsync(pool, ct);

        // No provider is registered for this provider kind — an operator
        // gap, not a crash: the gap is declared on the pool's own row so the
        // admin surface can show it, and re-tried every sweep. A destroying
        // pool keeps its phase.
        IMachineProvider provider;
        try
        {
            provider = ResolveProviderOrThrow(pool);
        }
        catch (DomainException ex) when (ex.Code == "machine_provider_not_configured")
        {
            // The pool records the gap and returns before anything is listed, bought or drained.
            await _pools.SetPhaseAsync(
                pool.Id,
                pool.Phase == "destroying"
                    ? "destroying"
                    : "converging",
                "provider_not_configured",
                now,
                ct);
            return;
        }

        var all = await _machines.ListForPoolAsync(pool.Id, ct);
        var roomCounts = await RoomCountsAsync(pool, ct);
        string? error = null;
        // A failure to SEE the provider's machines is never a proof the
        // provider holds none. The failure is reported on the row and every
        // step that decides by absence or by the full listing runs only on
        // the sweep the provider DID enumerate — until then the pool is
        // unresolved and retried next sweep.
        string? listRefusal = null;
        IReadOnlyList<ProviderMachineRef>? listed;
        try
        {
            listed = await provider.ListAsync(pool.Id, ct);
        }
        catch (MachineProviderException ex)
        {
            listed = null;
            error = listRefusal = ex.ErrorCode;
            _logger.LogWarning(
                "provider refused to list the pool's machines; nothing is requested or destroyed by tag until it answers: pool={PoolId} kind={Kind}",
                pool.Id, ex.ErrorCode);
        }

        if (pool.Phase == "destroying")
        {
            // A destroying pool drains regardless of how its machines
            // ended up in other states — those already dead stay dead.
            foreach (var machine in all.Where(m =>
                         MachineStates.IsLive(m.State) && m.State != "draining"))
            {
                // This is a conditional transition. A row that changed state since the read is
                // left for the next sweep.
                await _machines.TryTransitionAsync(
                    machine.Id, machine.State, "draining", now, null, ct);
            }

            // Reloaded so the machines just moved to draining are finished
            // this sweep.
            error = await FinishDrainingAsync(
                        pool, provider, all = await _machines.ListForPoolAsync(pool.Id, ct),
                        listed, _mayDestroy, now, ct) ?? error;

            // Under the pool's tag but claimed by no live row: the replacement
            // whose purchase succeeded but whose record never stored, a request
            // the sweep displaced, a previous sweep's exception.
            var untracked = await DestroyUntrackedAsync(pool, provider, listed, _mayDestroy, now, ct);
            // Kept instances are not an error here, so the manual-retirement code below can still
            // apply.
            if (untracked != "untracked_instances_kept")
                error = untracked ?? error;

            all = await _machines.ListForPoolAsync(pool.Id, ct);
            var remaining = all;
            await RetireDeadMachinesRecordsAsync(remaining, now, ct);
            // Delete only on a proof: the provider LISTED, every machine row
            // is dead, and a fresh listing names nothing under this pool's
            // tag that no OTHER pool's row claims. A lookup refusal proves
            // nothing.
            if (listed is not null && remaining.All(m => m.State == "dead"))
            {
                IReadOnlyList<ProviderMachineRef> left;
                try
                {
                    left = await provider.ListAsync(pool.Id, ct);
                }
                catch (MachineProviderException ex)
                {
                    // A refusal after the survivors died is an unresolved
                    // destroy, not a destroyed pool — the pool stays and is
                    // looked at again once the provider answers.
                    left = Array.Empty<ProviderMachineRef>();
                    error = ex.ErrorCode;
                    listed = null;
                }

                // Whatever is still running under the tag but claimed by no
                // other pool's live row is handed to the untracked step, and
                // the pool is deleted only once nothing of it is left.
                var unclaimed = new List<ProviderMachineRef>();
                foreach (var instance in left)
                    if (!await ClaimedByAnotherPoolAsync(pool, instance.ProviderMachineId, ct))
                        unclaimed.Add(instance);

                // Deletion needs both a listing that answered and nothing unclaimed left. A
                // refusal on the second listing set listed to null, so the pool survives that
                // sweep.
                if (listed is not null && unclaimed.Count == 0)
                {
                    await _pools.DeleteAsync(pool.Id, ct);
                    _logger.LogInformation(
                        "machine pool destroyed: pool={PoolId} project={ProjectId} env={Env}",
                        pool.Id, pool.ProjectId, pool.Env);
                    return;
                }

                if (listed is not null)
                {
                    var destroy = await DestroyUntrackedAsync(pool, provider, left, _mayDestroy, now, ct);
                    // Even a successful destroy reports provider_still_lists_machines, because
                    // deletion waits for a later listing to show nothing. Under manual retirement
                    // destroy returns untracked_instances_kept, which the check below turns into
                    // machine_retirement_manual.
                    error = destroy is null or "untracked_instances_destroyed"
                        ? "provider_still_lists_machines"
                        : destroy;
                }
            }

            // Under manual retirement a destroying pool whose instances are
            // kept running reports that on its row.
            if (!_mayDestroy && (error is null || error == "untracked_instances_kept"))
                error = "machine_retirement_manual";

            await _pools.SetPhaseAsync(pool.Id,
                "destroying", error, now, ct);
            return;
        }

        // Watching and expiry run before the live set is counted. A machine they drain this sweep
        // is already missing from it and is replaced in this same sweep.
        await WatchRotationAsync(pool, all, now, ct);
        await ExpireStartupAsync(pool, provider, all, now, ct);

        all = await _machines.ListForPoolAsync(pool.Id, ct);
        var current = all
            .Where(m => MachineStates.IsLive(m.State) && m.State != "draining")
            .ToList();

        var startHold = StartHold(pool, all, current, now, out var buyable);
        if (startHold is not null && startHold != pool.LastError)
            _logger.LogWarning(
                "machine pool holds its purchases: pool={PoolId} project={ProjectId} env={Env} version={Version} cause={Cause}",
                pool.Id, pool.ProjectId, pool.Env, pool.Version, startHold);
        // buyable may be less than the deficit while a start hold applies, and it is zero when the
        // retries are exhausted.
        if (current.Count < pool.DesiredSize)
        {
            for (var i = 0; i < buyable; i++)
            {
                var requested = new PoolMachine
                {
                    Id = PoolIds.NewMachineId(),
                    PoolId = pool.Id,
                    ProjectId = pool.ProjectId,
                    Env = pool.Env,
                    State = "requested",
                    ImageVersion = pool.ImageVersion,
                    ImageDigest = pool.ImageDigest,
                    PoolVersion = pool.Version,
                    RequestedAt = now,
                    CreatedAt = now,
                    UpdatedAt = now,
                };
                await _machines.InsertAsync(requested, ct);
                current.Add(requested);
            }
        }
        else if (current.Count > pool.DesiredSize)
        {
            var surplus = current.Count - pool.DesiredSize;
            // Surplus machines drain in DrainOrder, least advanced state first, then by fewest
            // rooms within a state. Example: desired 2 with requested, booting, and two
            // in_rotation machines drains the requested and the booting one. A machine with no
            // rooms counts 0.
            var victims = DrainOrder
                .SelectMany(state => current.Where(m => m.State == state).OrderBy(
                    m => roomCounts.GetValueOrDefault(m.Id)))
                .Take(surplus)
                .ToList();
            foreach (var machine in victims)
            {
                // The transition is conditional on the state read earlier. A row that moved in the
                // meantime is not drained, so fewer than the surplus may drain this sweep, and the
                // next sweep recounts.
                if (await _machines.TryTransitionAsync(
                        machine.Id, machine.State, "draining", now, null, ct))
                    current.Remove(machine);
            }
        }

        // Reloaded so the requests inserted above are created this sweep.
        error = await IssueCreatesAsync(
                    pool, provider, all = await _machines.ListForPoolAsync(pool.Id, ct),
                    listed, listRefusal, now, ct) ?? error;

        // Any instance under the pool's tag that a live row does not hold:
        // a replacement whose purchase succeeded but whose record never
        // stored, a request the sweep above displaced, a previous sweep's
        // exception.
        var untrackedResult = await DestroyUntrackedAsync(pool, provider, listed, _mayDestroy, now, ct);
        var keptUntracked = untrackedResult == "untracked_instances_kept";
        if (!keptUntracked)
            error = untrackedResult ?? error;

        error = await AdvanceBootingAsync(
                    pool, provider, all = await _machines.ListForPoolAsync(pool.Id, ct),
                    now, ct) ?? error;

        error = await KeepServingMachinesNamedAsync(
                    pool, provider, all = await _machines.ListForPoolAsync(pool.Id, ct),
                    now, ct) ?? error;

        // The pool's replicas are swept against its machines every run.
        if (_rollout is not null)
            await _rollout.SweepAsync(pool, all = await _machines.ListForPoolAsync(pool.Id, ct), now, ct);

        error = await FinishDrainingAsync(
                    pool, provider, all = await _machines.ListForPoolAsync(pool.Id, ct),
                    listed, _mayDestroy, now, ct) ?? error;

        // Exhausted start retries outrank any other error; otherwise the
        // sweep's own error comes first and a start back-off is reported only
        // when nothing else is.
        error = startHold == "start_retries_exhausted" ? startHold : error ?? startHold;

        var after = all = await _machines.ListForPoolAsync(pool.Id, ct);
        await RetireDeadMachinesRecordsAsync(after, now, ct);
        // A kept untracked instance does not block convergence. Its code is written only after
        // this check, and only when no other error is set.
        var converged = after.Count(m =>
                            MachineStates.IsLive(m.State) && m.State != "draining") ==
                        pool.DesiredSize &&
                        after.All(m => m.State != "draining") &&
                        error is null;
        if (keptUntracked && error is null)
            error = "untracked_instances_kept";
        await _pools.SetPhaseAsync(pool.Id,
            converged ? "active" : "converging", error, now, ct);
    }

    /// <summary>
    /// Counts the failed starts of the pool's current version since its last
    /// machine in rotation and decides how many machines may be bought now:
    /// none once the retry limit is reached, otherwise at most one after an
    /// exponential back-off and only while every current machine is in
    /// rotation.
    /// </summary>
    private string? StartHold(
        MachinePool pool,
        IReadOnlyList<PoolMachine> all,
        IReadOnlyList<PoolMachine> current,
        DateTime now,
        out int buyable)
    {
        buyable = Math.Max(0, pool.DesiredSize - current.Count);
        var failedStarts = 0;
        var lastFailure = DateTime.MinValue;
        // The scan goes newest first over this version's rows and stops at the first machine that
        // ever reached rotation. Failures older than the last success never count toward the
        // back-off.
        foreach (var machine in all
                     .Where(m => m.PoolVersion == pool.Version)
                     .OrderByDescending(m => m.RequestedAt))
        {
            if (machine.InRotationAt.HasValue)
                break;
            if (machine.State is "draining" or "dead" && PoolErrors.IsFailedStart(machine.LastError))
            {
                failedStarts++;
                var failedAt = machine.DrainingAt ?? machine.DeadAt ?? machine.RequestedAt;
                if (failedAt > lastFailure)
                    lastFailure = failedAt;
            }
        }

        // A hold applies only when there are failed starts and a deficit. With nothing to buy, no
        // cause is reported.
        if (failedStarts == 0 || buyable == 0)
            return null;

        if (failedStarts >= _health.StartRetryLimit)
        {
            buyable = 0;
            return "start_retries_exhausted";
        }

        // The delay doubles per failed start. Example: a 30 s base and 3 failures give 30 × 2² =
        // 120 s after the latest failure.
        var backoff = _health.StartRetryBaseDelay * Math.Pow(2, failedStarts - 1);
        // While any current machine is not in rotation, nothing is bought. At most one trial start
        // is outstanding at a time.
        var unsettled = current.Any(m => m.State != "in_rotation");
        // Even when one machine may be bought, the back-off code is still returned. It reaches the
        // row only if the sweep has no other error.
        buyable = now < lastFailure + backoff || unsettled ? 0 : 1;
        return "start_retry_backoff";
    }

    /// <summary>
    /// Creates an instance for every requested row that holds none — or
    /// adopts the instance the provider already lists under the row's tag.
    /// Without a listing nothing is created and the refusal is reported on
    /// each row.
    /// </summary>
    private async Task<string?> IssueCreatesAsync(
        MachinePool pool,
        IMachineProvider provider,
        IReadOnlyList<PoolMachine> all,
        IReadOnlyList<ProviderMachineRef>? listed,
        string? listRefusal,
        DateTime now,
        CancellationToken ct)
    {
        var pending = all.Where(m => m.State == "requested" && m.ProviderMachineId is null).ToList();
        if (pending.Count == 0)
            return null;

        // Without a listing, nothing can show whether an instance already exists under a row's
        // tag. Creating now could buy a second instance for the same row, so each row records the
        // refusal instead.
        if (listed is null)
        {
            foreach (var machine in pending)
                await _machines.SetLastErrorAsync(machine.Id, listRefusal, now, ct);
            return listRefusal;
        }

        // Only the first listed instance per machine tag is adoptable. Any other instance under
        // the same tag is left to the untracked step, which reports that the row already holds
        // one.
        var adoptable = listed
            .Where(r => r.MachineId is not null)
            .GroupBy(r => r.MachineId!, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First().ProviderMachineId, StringComparer.Ordinal);

        string? error = null;
        bool? certificateServes = null;
        foreach (var m in pending)
        {
            if (adoptable.TryGetValue(m.Id, out var adoptedId))
            {
                // An instance another pool's live row claims is never adopted.
                if (!await ClaimedByAnotherPoolAsync(pool, adoptedId, ct))
                {
                    await _machines.TryTransitionAsync(m.Id, "requested", "booting", now, adoptedId, ct);
                    await _machines.SetLastErrorAsync(m.Id, null, now, ct);
                    _logger.LogInformation(
                        "machine adopted from the provider's list instead of created: pool={PoolId} machine={MachineId} provider_machine={ProviderMachineId}",
                        pool.Id, m.Id, adoptedId);
                }

                // This continue sits outside the claim check. A row whose tagged instance another
                // pool claims is neither adopted nor created this sweep and stays requested.
                continue;
            }

            if (_deployments is not null && string.IsNullOrWhiteSpace(pool.ExecutorSlug))
            {
                _logger.LogWarning(
                    "machine pool has no executor slug; no machine can be started: pool={PoolId}",
                    pool.Id);
                // This returns for the whole pool. Rows before this one were already adopted or
                // created this sweep, and rows after it are not touched.
                return "executor_slug_missing";
            }

            MachineStartupEnvironment? startup = null;
            string? launcherRef = null;
            if (_deployments is not null)
            {
                var scope = new RoomScope(pool.ProjectId, pool.Env, pool.ExecutorSlug);
                GameServerHosting? hostingFacts = null;
                if (_hosting is not null)
                    hostingFacts = await _hosting.ResolveAsync(pool.ProjectId, pool.Env, pool.ExecutorSlug, ct);

                if (string.IsNullOrWhiteSpace(_launcherImageRef))
                {
                    await _machines.SetLastErrorAsync(m.Id, "launcher_image_missing", now, ct);
                    _logger.LogWarning(
                        "this cluster names no launcher image (Provisioning:LauncherImageRef) and every pooled machine boots the launcher; no machine can be started: pool={PoolId}",
                        pool.Id);
                    return "launcher_image_missing";
                }

                launcherRef = _launcherImageRef;
                try
                {
                    // A credential failure affects only this row. Later rows are still attempted.
                    startup = await IssueStartupAsync(scope, pool, m, hostingFacts, now, ct);
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    await _machines.SetLastErrorAsync(m.Id, "credential_not_issued", now, ct);
                    error ??= "credential_not_issued";
                    _logger.LogWarning(ex,
                        "machine start-up credential not issued: pool={PoolId} machine={MachineId}",
                        pool.Id, m.Id);
                    continue;
                }
            }

            var publicHost = PublicHostFor(m.Id, startup);
            if (publicHost is not null && _certificates is not null)
            {
                // The certificate is looked up at most once per call, and the answer holds for
                // every later row. _dns cannot be null here because PublicHostFor returns a host
                // only when _dns is set.
                certificateServes ??=
                    (await _certificates.GetAsync(MachinePublicName.NormalizeZone(_dns!.Zone), ct))?.ServesAt(now) ?? false;
                // Once the zone's certificate does not serve, every later row with a public host
                // is skipped too. The warning is logged only for the first of them.
                if (certificateServes != true)
                {
                    await _machines.SetLastErrorAsync(m.Id, "tls_certificate_not_issued", now, ct);
                    if (error is null)
                    {
                        _logger.LogWarning(
                            "machine not bought: the zone holds no valid TLS certificate yet, and a machine without one could not serve wss: pool={PoolId} machine={MachineId}",
                            pool.Id, m.Id);
                        error = "tls_certificate_not_issued";
                    }

                    continue;
                }
            }

            try
            {
                // The row is stamped with the pool's current version and digest before the create,
                // so it records what the purchase was made with.
                if (!string.Equals(m.ImageVersion, pool.ImageVersion, StringComparison.Ordinal) ||
                    !string.Equals(m.ImageDigest, pool.ImageDigest, StringComparison.Ordinal))
                    await _machines.SetImageVersionAsync(m.Id, pool.ImageVersion, pool.ImageDigest, now, ct);

                var created = await provider.CreateAsync(
                    CreateSpec(pool, m.Id, startup, launcherRef, publicHost), ct);
                // The provider id is stored in the same conditional transition. If the row already
                // left requested, the transition fails and the bought instance is handled below.
                if (await _machines.TryTransitionAsync(m.Id, "requested", "booting", now, created.ProviderMachineId, ct))
                {
                    await _machines.SetLastErrorAsync(m.Id, null, now, ct);
                    continue;
                }

                // The row left requested while the create was in flight.
                await _machines.SetProviderMachineIdAsync(m.Id, created.ProviderMachineId, now, ct);
                error = await DestroyAbandonedCreateAsync(
                            pool, provider, m.Id, created.ProviderMachineId, now, ct) ?? error;
            }
            catch (MachineProviderException ex)
            {
                await _machines.SetLastErrorAsync(m.Id, ex.ErrorCode, now, ct);
                error ??= ex.ErrorCode;
                _logger.LogWarning(
                    "machine create refused: pool={PoolId} machine={MachineId} kind={Kind}",
                    pool.Id, m.Id, ex.ErrorCode);
            }
        }

        return error;
    }

    private async Task<string?> DestroyAbandonedCreateAsync(
        MachinePool pool,
        IMachineProvider provider,
        string machineId,
        string providerMachineId,
        DateTime now,
        CancellationToken ct)
    {
        var machine = await _machines.GetAsync(machineId, ct);
        // Under manual retirement nothing is destroyed here. The id stays on the row, and the
        // instance stays until someone removes it at the provider.
        if (!_mayDestroy)
        {
            _logger.LogWarning(
                "machine left requested while its create was in flight; machine retirement is manual, so the instance it bought is kept and its id stays on the row: pool={PoolId} project={ProjectId} env={Env} machine={MachineId} state={State} provider_machine={ProviderMachineId}",
                pool.Id, pool.ProjectId, pool.Env, machineId, machine?.State ?? "unknown", providerMachineId);
            return null;
        }

        _logger.LogWarning(
            "machine left requested while its create was in flight; the instance it bought is destroyed at once: pool={PoolId} project={ProjectId} env={Env} machine={MachineId} state={State} provider_machine={ProviderMachineId}",
            pool.Id, pool.ProjectId, pool.Env, machineId, machine?.State ?? "unknown", providerMachineId);
        try
        {
            await provider.DestroyAsync(providerMachineId, ct);
            return null;
        }
        catch (MachineProviderException ex)
        {
            await _machines.SetLastErrorAsync(machineId, ex.ErrorCode, now, ct);
            _logger.LogWarning(
                "abandoned instance could not be destroyed, its id stays on the row for the drain sweep: pool={PoolId} machine={MachineId} provider_machine={ProviderMachineId} kind={Kind}",
                pool.Id, machineId, providerMachineId, ex.ErrorCode);
            return ex.ErrorCode;
        }
    }

    /// <summary>
    /// The create spec a machine of the pool would be bought with, start-up
    /// environment included.
    /// </summary>
    public async Task<MachineCreateSpec> StartupSpecAsync(
        MachinePool pool,
        PoolMachine m,
        DateTime now,
        CancellationToken ct)
    {
        if (_deployments is null || _credentials is null)
            throw DomainException.Conflict("conflict",
                "This cluster mints no machine identities (no deployment record store or credential issuer), so a machine has no start-up environment.");
        if (string.IsNullOrWhiteSpace(pool.ExecutorSlug))
            throw DomainException.Conflict("conflict", "The pool names no game server (executor_slug_missing).");
        if (string.IsNullOrWhiteSpace(_launcherImageRef))
            throw DomainException.Conflict("conflict", "This cluster names no launcher image (launcher_image_missing).");

        var scope = new RoomScope(pool.ProjectId, pool.Env, pool.ExecutorSlug);
        var hostingFacts = _hosting is null
            ? null
            : await _hosting.ResolveAsync(pool.ProjectId, pool.Env, pool.ExecutorSlug, ct);
        var startup = await IssueStartupAsync(scope, pool, m, hostingFacts, now, ct);
        return CreateSpec(pool, m.Id, startup, _launcherImageRef, PublicHostFor(m.Id, startup));
    }

    private async Task<MachineStartupEnvironment> IssueStartupAsync(
        RoomScope scope,
        MachinePool pool,
        PoolMachine m,
        GameServerHosting? hostingFacts,
        DateTime now,
        CancellationToken ct)
    {
        // The deployment record is created only when absent, so reissuing for the same machine
        // keeps its record.
        if (await _deployments!.GetAsync(m.Id, ct) is null)
            await _deployments.RecordPooledMachineAsync(
                scope, m.Id, pool.Region, new DateTimeOffset(now, TimeSpan.Zero), ct);

        var credential = _credentials?.Issue(scope, m.Id, null) ??
                         throw new InvalidOperationException(
                             "A deployment record store is registered without a credential issuer.");
        return MachineStartupEnvironment.Validated(
            credential.ApiUrl, pool.ExecutorSlug, credential.DeploymentToken,
            hostingFacts?.HostingMode, hostingFacts?.FunctionId);
    }

    private MachineCreateSpec CreateSpec(
        MachinePool pool,
        string machineId,
        MachineStartupEnvironment? startup,
        string? launcherRef,
        string? publicHost)
        => new(
            pool.Id,
            pool.ProjectId,
            pool.Env,
            machineId,
            pool.Region,
            pool.MachineType,
            pool.ImageVersion,
            _images?.ImageRef(pool.ProjectId, pool.ExecutorSlug, pool.ImageVersion, pool.ImageDigest),
            startup,
            launcherRef,
            pool.RoomsPerMachine,
            publicHost);

    /// <summary>
    /// Destroys — or, under manual retirement, keeps and reports — every
    /// listed instance under the pool's tag that no live row of this pool
    /// holds and no other pool's live row claims.
    /// </summary>
    private async Task<string?> DestroyUntrackedAsync(
        MachinePool pool,
        IMachineProvider provider,
        IReadOnlyList<ProviderMachineRef>? listed,
        bool mayDestroy,
        DateTime now,
        CancellationToken ct)
    {
        // A null listing is a refusal and decides nothing. An empty listing has nothing to check.
        if (listed is null || listed.Count == 0)
            return null;

        var machines = await _machines.ListForPoolAsync(pool.Id, ct);
        // Draining rows count as owners, so the instance of a machine still being drained is never
        // treated as untracked.
        var owned = machines
            .Where(m => m.State != "dead" && m.ProviderMachineId is not null)
            .Select(m => m.ProviderMachineId!)
            .ToHashSet(StringComparer.Ordinal);
        var liveByMachine = machines
            .Where(m => m.State != "dead")
            .ToDictionary(m => m.Id, StringComparer.Ordinal);

        string? error = null;
        var destroyed = 0;
        var kept = 0;
        foreach (var r in listed.Where(r => !owned.Contains(r.ProviderMachineId)))
        {
            if (await ClaimedByAnotherPoolAsync(pool, r.ProviderMachineId, ct))
                continue;

            if (!mayDestroy)
            {
                kept++;
                // Only the row whose machine tag matches the kept instance gets the code. It is
                // written only when that row's error differs.
                var holder = r.MachineId is not null && liveByMachine.TryGetValue(r.MachineId, out var live)
                    ? live
                    : null;
                if (holder is not null && holder.LastError != "untracked_instances_kept")
                    await _machines.SetLastErrorAsync(holder.Id, "untracked_instances_kept", now, ct);
                if (_keptLogged.TryAdd(r.ProviderMachineId, 0))
                    _logger.LogWarning(
                        "untracked instance under the pool's tag kept running, machine retirement is manual: pool={PoolId} project={ProjectId} env={Env} provider_machine={ProviderMachineId} machine_tag={MachineTag}",
                        pool.Id, pool.ProjectId, pool.Env, r.ProviderMachineId, r.MachineId ?? "none");
                continue;
            }

            try
            {
                await provider.DestroyAsync(r.ProviderMachineId, ct);
            }
            catch (MachineProviderException ex)
            {
                error ??= ex.ErrorCode;
                _logger.LogWarning(
                    "untracked instance under the pool's tag could not be destroyed: pool={PoolId} provider_machine={ProviderMachineId} machine_tag={MachineTag} kind={Kind}",
                    pool.Id, r.ProviderMachineId, r.MachineId ?? "none", ex.ErrorCode);
                continue;
            }

            destroyed++;
            var owner = r.MachineId is not null && liveByMachine.TryGetValue(r.MachineId, out var row)
                ? row
                : null;
            if (owner is not null)
                await _machines.SetLastErrorAsync(owner.Id, "untracked_instances_destroyed", now, ct);
            _logger.LogWarning(
                "untracked instance under the pool's tag destroyed: pool={PoolId} project={ProjectId} env={Env} provider_machine={ProviderMachineId} machine_tag={MachineTag} cause={Cause}",
                pool.Id, pool.ProjectId, pool.Env, r.ProviderMachineId, r.MachineId ?? "none",
                owner is null
                    ? "no live machine row carries this tag"
                    : "machine row already holds " + owner.ProviderMachineId);
        }

        // Precedence: a destroy refusal beats destroyed, and destroyed beats kept.
        if (destroyed > 0 && error is null)
            error = "untracked_instances_destroyed";
        if (kept > 0 && error is null)
            error = "untracked_instances_kept";
        return error;
    }

    /// <summary>
    /// Moves booting machines on: a machine the provider no longer lists is
    /// drained; one with a public address is named in DNS (when a registrar
    /// is configured) and marked ready once reachable.
    /// </summary>
    private async Task<string?> AdvanceBootingAsync(
        MachinePool pool,
        IMachineProvider provider,
        IReadOnlyList<PoolMachine> all,
        DateTime now,
        CancellationToken ct)
    {
        // Without a probe, no booting machine advances. It stays booting until
        // ExpireStartupAsync's boot timeout drains it.
        if (_reachability is null)
            return null;

        string? error = null;
        foreach (var m in all.Where(m => m.State == "booting" && m.ProviderMachineId is not null))
        {
            ProviderMachineInspection? inspection;
            try
            {
                inspection = await provider.InspectAsync(m.ProviderMachineId!, ct);
            }
            catch (MachineProviderException ex)
            {
                await _machines.SetLastErrorAsync(m.Id, ex.ErrorCode, now, ct);
                error ??= ex.ErrorCode;
                continue;
            }

            // A null inspection means the provider no longer lists the instance.
            if (inspection is null)
            {
                _logger.LogWarning(
                    "booting machine no longer listed by the provider; draining it so its identity dies with it: pool={PoolId} machine={MachineId}",
                    pool.Id, m.Id);
                await _machines.TryTransitionAsync(m.Id, "booting", "draining", now, null, ct);
                continue;
            }

            // With no public address yet, the machine just keeps booting and is looked at again
            // next sweep.
            if (inspection.PublicIp is null)
                continue;

            if (_dns is not null)
            {
                try
                {
                    // The name is registered before reachability is checked. A machine becomes
                    // ready only after its name exists.
                    await _dns.RegisterAsync(m.Id, inspection.PublicIp, ct);
                    _named[m.Id] = 0;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    await _machines.SetLastErrorAsync(m.Id, "dns_not_registered", now, ct);
                    error ??= "dns_not_registered";
                    _logger.LogWarning(ex,
                        "machine name not registered in DNS, machine stays booting until it is: pool={PoolId} machine={MachineId} ip={Ip}",
                        pool.Id, m.Id, inspection.PublicIp);
                    continue;
                }
            }

            bool reachable;
            try
            {
                reachable = await _reachability.IsReachableAsync(inspection.PublicIp, ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogWarning(ex,
                    "reachability probe failed: pool={PoolId} machine={MachineId}",
                    pool.Id, m.Id);
                // A probe failure counts as unreachable. No error is written, and the machine is
                // probed again next sweep.
                reachable = false;
            }

            if (reachable && await PoolMachineTransitions.MarkReadyAsync(_machines, m.Id, now, ct))
            {
                // The error is cleared only when this call moved the row to ready.
                await _machines.SetLastErrorAsync(m.Id, null, now, ct);
                _logger.LogInformation(
                    "machine reachable on its game ports, ready: pool={PoolId} machine={MachineId} ip={Ip}",
                    pool.Id, m.Id, inspection.PublicIp);
            }
        }

        return error;
    }

    /// <summary>
    /// Keeps serving machines named in DNS: a ready or in-rotation machine whose name this process
    /// has not registered (after a restart, every one) is looked up at the provider and its name
    /// registered again under its current public address.
    /// </summary>
    private async Task<string?> KeepServingMachinesNamedAsync(
        MachinePool pool,
        IMachineProvider provider,
        IReadOnlyList<PoolMachine> all,
        DateTime now,
        CancellationToken ct)
    {
        if (_dns is null)
            return null;

        string? error = null;
        foreach (var m in all.Where(AwaitsName))
        {
            ProviderMachineInspection? inspection;
            try
            {
                inspection = await provider.InspectAsync(m.ProviderMachineId!, ct);
            }
            catch (MachineProviderException ex)
            {
                await _machines.SetLastErrorAsync(m.Id, ex.ErrorCode, now, ct);
                error ??= ex.ErrorCode;
                continue;
            }

            // An instance the provider no longer lists, or one without a public address, has
            // nothing to name; it is looked at again next sweep.
            if (inspection?.PublicIp is null)
                continue;

            try
            {
                await _dns.RegisterAsync(m.Id, inspection.PublicIp, ct);
                _named[m.Id] = 0;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                await _machines.SetLastErrorAsync(m.Id, "dns_not_registered", now, ct);
                error ??= "dns_not_registered";
                _logger.LogWarning(ex,
                    "serving machine's name not registered in DNS, retried next sweep: pool={PoolId} machine={MachineId} ip={Ip}",
                    pool.Id, m.Id, inspection.PublicIp);
                continue;
            }

            // Only the error this step wrote is cleared once the name exists again.
            if (m.LastError == "dns_not_registered")
                await _machines.SetLastErrorAsync(m.Id, null, now, ct);
        }

        return error;
    }

    /// <summary>
    /// Takes a machine in rotation out of the pool once its uplink has been
    /// gone longer than the grace period.
    /// </summary>
    private async Task WatchRotationAsync(
        MachinePool pool,
        IReadOnlyList<PoolMachine> all,
        DateTime now,
        CancellationToken ct)
    {
        if (_uplink is null)
            return;

        foreach (var m in all.Where(m => m.State == "in_rotation"))
        {
            // A connection seen within the grace period counts as connected, even if the uplink is
            // down right now.
            var recentlySeen = m.UplinkSeenAt is { } seenAt && now - seenAt < _health.UplinkLostGrace;
            if (_uplink.IsConnected(pool.ProjectId, pool.Env, m.Id) || recentlySeen)
            {
                if (m.UplinkLostAt.HasValue)
                    await _machines.SetUplinkLostAtAsync(m.Id, null, now, ct);
            }
            else if (m.UplinkLostAt is null)
            {
                // The first missed sweep only stamps the loss time. Draining waits for the grace
                // period to pass from that stamp.
                await _machines.SetUplinkLostAtAsync(m.Id, now, now, ct);
            }
            else if (now - m.UplinkLostAt.Value >= _health.UplinkLostGrace &&
                     await _machines.TryTransitionAsync(m.Id, "in_rotation", "draining", now, null, ct))
            {
                await _machines.SetLastErrorAsync(m.Id, "uplink_lost", now, ct);
                _logger.LogWarning(
                    "machine left rotation: pool={PoolId} project={ProjectId} env={Env} machine={MachineId} at={At:O} cause=uplink lost since {LostAt:O}; its rooms close under the room-registry sweep, a replacement is requested this sweep",
                    pool.Id, pool.ProjectId, pool.Env, m.Id, now, m.UplinkLostAt.Value);
            }
        }
    }

    /// <summary>
    /// Drains a machine that stayed booting past the boot timeout, or ready
    /// past the start timeout, recording the provider's observation first.
    /// </summary>
    private async Task ExpireStartupAsync(
        MachinePool pool,
        IMachineProvider provider,
        IReadOnlyList<PoolMachine> all,
        DateTime now,
        CancellationToken ct)
    {
        foreach (var m in all)
        {
            var cause = m.State switch
            {
                "booting" when m.ProviderMachineId is not null && m.BootingAt is { } bootingAt &&
                               now - bootingAt >= _health.BootTimeout => "boot_timeout",
                "ready" when LatestOkReportAt(m) is { } okAt &&
                             now - okAt >= _health.StartTimeout => "start_timeout",
                _ => null,
            };
            if (cause is null)
                continue;

            // The provider's observation is written even when the transition below then fails.
            await RecordProviderObservationAsync(provider, m, now, ct);
            if (await _machines.TryTransitionAsync(m.Id, m.State, "draining", now, null, ct))
            {
                await _machines.SetLastErrorAsync(m.Id, cause, now, ct);
                _logger.LogWarning(
                    "machine never entered rotation: pool={PoolId} project={ProjectId} env={Env} machine={MachineId} state={State} cause={Cause} at={At:O}; the provider's observation is on the row, a replacement is requested this sweep",
                    pool.Id, pool.ProjectId, pool.Env, m.Id, m.State, cause, now);
            }
        }
    }

    /// <summary>
    /// An empty report list yields null, which means no start timeout applies.
    /// </summary>
    private static DateTime? LatestOkReportAt(PoolMachine m)
        => m.StartupReports
            .Where(r => r.Source == "machine" && r.Status == "ok")
            .Select(r => (DateTime?)r.At)
            .Max();

    private async Task RecordProviderObservationAsync(
        IMachineProvider provider,
        PoolMachine m,
        DateTime now,
        CancellationToken ct)
    {
        string detail;
        // A row with no provider id was never bought, so it is reported as unlisted without asking
        // the provider.
        if (m.ProviderMachineId is null)
        {
            detail = "listed=false";
        }
        else
        {
            try
            {
                var inspection = await provider.InspectAsync(m.ProviderMachineId, ct);
                detail = inspection is null
                    ? "listed=false"
                    : $"listed=true status={inspection.ProviderStatus} power={inspection.PowerStatus ?? "unknown"} ip={inspection.PublicIp ?? "none"}";
            }
            catch (MachineProviderException ex)
            {
                detail = "inspect refused: " + ex.ErrorCode;
            }
        }

        await _machines.SetStartupReportAsync(m.Id, new MachineStartupReport
        {
            Phase = "inspect",
            Status = "observed",
            Detail = detail,
            At = now,
            Source = "provider",
        }, now, ct);
    }

    /// <summary>
    /// Closes a draining machine's rooms, then destroys its instance and any
    /// second instance under its tag when destroying is allowed; a machine
    /// whose instance is gone is marked dead.
    /// </summary>
    private async Task<string?> FinishDrainingAsync(
        MachinePool pool,
        IMachineProvider provider,
        IReadOnlyList<PoolMachine> all,
        IReadOnlyList<ProviderMachineRef>? listed,
        bool mayDestroy,
        DateTime now,
        CancellationToken ct)
    {
        string? error = null;
        foreach (var m in all.Where(m => m.State == "draining"))
        {
            // Rooms are closed before any destroy, and again on every sweep the machine stays
            // draining.
            var closed = await _roomCloser.CloseAllAsync(pool.ProjectId, pool.Env, m.Id, now, ct);
            if (closed.Count > 0)
                _logger.LogInformation(
                    "rooms closed with their machine: pool={PoolId} machine={MachineId} rooms={Rooms} cause={Cause}",
                    pool.Id, m.Id, string.Join(",", closed), m.LastError ?? "taken out of the pool");

            var underItsTag = new List<string>();
            // Twins are listed instances under this machine's tag with a different provider id
            // that no other pool's live row claims. Without a listing there are none.
            foreach (var r in (listed ?? Array.Empty<ProviderMachineRef>())
                         .Where(r => r.MachineId == m.Id && r.ProviderMachineId != m.ProviderMachineId))
            {
                if (!await ClaimedByAnotherPoolAsync(pool, r.ProviderMachineId, ct))
                    underItsTag.Add(r.ProviderMachineId);
            }

            // A row with no instance id and no twin has nothing left at the provider. It is marked
            // dead even under manual retirement.
            if (m.ProviderMachineId is null && underItsTag.Count == 0)
            {
                await MarkDeadAsync(m, now, ct);
                continue;
            }

            if (!mayDestroy)
            {
                error = await KeepDrainingAsync(pool, provider, m, listed, underItsTag, now, ct) ?? error;
                continue;
            }

            try
            {
                // Twins go before the row's own instance. A refusal on a twin skips the main
                // destroy until a later sweep, because the catch is outside the loop.
                foreach (var twin in underItsTag)
                {
                    await provider.DestroyAsync(twin, ct);
                    _logger.LogWarning(
                        "a second instance under a draining machine's tag destroyed with it: pool={PoolId} machine={MachineId} provider_machine={ProviderMachineId}",
                        pool.Id, m.Id, twin);
                }

                if (m.ProviderMachineId is null)
                {
                    await MarkDeadAsync(m, now, ct);
                    continue;
                }

                await provider.DestroyAsync(m.ProviderMachineId, ct);
                // An accepted destroy is not proof. The row dies only once an inspection no longer
                // finds the instance; otherwise it stays draining and the destroy repeats next
                // sweep.
                if (await provider.InspectAsync(m.ProviderMachineId, ct) is null)
                    await MarkDeadAsync(m, now, ct);
            }
            catch (MachineProviderException ex)
            {
                await _machines.SetLastErrorAsync(m.Id, ex.ErrorCode, now, ct);
                error ??= ex.ErrorCode;
                _logger.LogWarning(
                    "machine destroy refused: pool={PoolId} machine={MachineId} kind={Kind}",
                    pool.Id, m.Id, ex.ErrorCode);
            }
        }

        return error;
    }

    /// <summary>
    /// Under manual retirement a draining machine is marked dead only once
    /// the provider no longer holds its instance; otherwise it is kept and
    /// reported once.
    /// </summary>
    private async Task<string?> KeepDrainingAsync(
        MachinePool pool,
        IMachineProvider provider,
        PoolMachine m,
        IReadOnlyList<ProviderMachineRef>? listed,
        IReadOnlyList<string> underItsTag,
        DateTime now,
        CancellationToken ct)
    {
        // The inspect runs only when no second instance is under the tag, the provider did list,
        // and the listing lacks the instance. The line above marks a row with neither an id nor a
        // twin dead, so here the row always holds a provider id and the ! cannot meet null.
        if (underItsTag.Count == 0 && listed is not null &&
            listed.All(r => r.ProviderMachineId != m.ProviderMachineId))
        {
            try
            {
                if (await provider.InspectAsync(m.ProviderMachineId!, ct) is null)
                {
                    await MarkDeadAsync(m, now, ct);
                    return null;
                }
            }
            catch (MachineProviderException ex)
            {
                await _machines.SetLastErrorAsync(m.Id, ex.ErrorCode, now, ct);
                return ex.ErrorCode;
            }
        }

        // Logged once per machine id for the life of the process. The set is shared with provider
        // ids from the untracked step.
        if (_keptLogged.TryAdd(m.Id, 0))
            _logger.LogWarning(
                "machine out of rotation and kept running, machine retirement is manual; its instance is reclaimed at the provider by hand: pool={PoolId} project={ProjectId} env={Env} machine={MachineId} provider_machine={ProviderMachineId} cause={Cause}",
                pool.Id, pool.ProjectId, pool.Env, m.Id, m.ProviderMachineId ?? "none",
                m.LastError ?? "taken out of the pool");
        return null;
    }

    private async Task<bool> ClaimedByAnotherPoolAsync(MachinePool pool, string providerMachineId, CancellationToken ct)
    {
        var claim = await PoolMachineClaims.FindLiveClaimAsync(
            _machines, _pools, pool.Provider, providerMachineId, pool.Id, ct);
        if (claim is null)
            return false;

        if (_claimedLogged.TryAdd(providerMachineId, 0))
            _logger.LogInformation(
                "instance under the pool's tag is claimed by a live machine row of another pool and is left to it: pool={PoolId} provider_machine={ProviderMachineId} claimed_by={MachineId} claiming_pool={ClaimingPoolId}",
                pool.Id, providerMachineId, claim.Id, claim.PoolId);
        return true;
    }

    private async Task MarkDeadAsync(PoolMachine m, DateTime now, CancellationToken ct)
    {
        // The transition result is ignored. Records and the DNS name are retired either way.
        await _machines.TryTransitionAsync(m.Id, "draining", "dead", now, null, ct);
        await RetireDeploymentRecordAsync(m.Id, now, ct);
        await ForgetNameAsync(m.PoolId, m.Id, ct);
    }

    private string? PublicHostFor(string machineId, MachineStartupEnvironment? startup)
        => _dns is null || startup is null || startup.StartsAProcessPerRoom
            ? null
            : MachinePublicName.For(machineId, _dns.Zone);

    private async Task ForgetNameAsync(string poolId, string machineId, CancellationToken ct)
    {
        if (_dns is null)
            return;

        // The id is dropped from the set before the unregister, so a failed unregister still
        // counts as forgotten here.
        _named.TryRemove(machineId, out _);
        try
        {
            await _dns.UnregisterAsync(poolId, machineId, ct);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex,
                "machine DNS record not removed; a machine id is never reused, so the record only dangles: machine={MachineId}",
                machineId);
        }
    }

    private async Task RetireDeploymentRecordAsync(string machineId, DateTime now, CancellationToken ct)
    {
        if (_deployments is null)
            return;

        var at = new DateTimeOffset(now, TimeSpan.Zero);
        var record = await _deployments.GetAsync(machineId, ct);
        // Only a pooled machine's record that is launched or registered is marked dead. Process
        // records on the machine are marked dead on every call.
        if (record is { IsPooledMachine: true, State: DeploymentState.Launched or DeploymentState.Registered })
            await _deployments.MarkDeadAsync(machineId, at, ct);
        await _deployments.MarkProcessesDeadOnMachineAsync(machineId, Array.Empty<string>(), at, ct);
    }

    private async Task RetireDeadMachinesRecordsAsync(IReadOnlyList<PoolMachine> all, DateTime now, CancellationToken ct)
    {
        if (_deployments is null)
            return;

        foreach (var machine in all.Where(m => m.State == "dead"))
            await RetireDeploymentRecordAsync(machine.Id, now, ct);
    }

    private async Task<Dictionary<string, int>> RoomCountsAsync(MachinePool pool, CancellationToken ct)
    {
        var rooms = await _rooms.ListForEnvAsync(pool.ProjectId, pool.Env, ct);
        // Rooms with no host are ignored. A machine hosting none is absent from the map and counts
        // 0.
        return rooms
            .Where(r => PoolMachineRoomCloser.HostOf(r) is not null)
            .GroupBy(r => PoolMachineRoomCloser.HostOf(r)!, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal);
    }

    /// <summary>
    /// Least advanced first, so a surplus is shed from machines that serve nothing yet before any
    /// in rotation.
    /// </summary>
    private static readonly string[] DrainOrder = ["requested", "booting", "ready", "in_rotation"];

    /// <summary>
    /// Ready or in-rotation machines that hold an instance but have no name registered by this
    /// process.
    /// </summary>
    private bool AwaitsName(PoolMachine m)
        => m.State is "ready" or "in_rotation" &&
           m.ProviderMachineId is not null &&
           !_named.ContainsKey(m.Id);
}
