using System.Text.Json;
using VelbeTec.Platform.Application.AuditLog;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Matchmaking;
using VelbeTec.Platform.Application.Projects;
using VelbeTec.Platform.Domain.Common;
using VelbeTec.Platform.Domain.Functions;
using VelbeTec.Platform.Domain.Organization;
using VelbeTec.Platform.Domain.Provisioning;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// One pool a project+env+executor declares on one point of presence (ADR-0016, ADR-0018 Layers 1-2): the contract the reconciler fills and the drivers serve from. It also owns the pool's machines: listing them, draining one, removing one, attaching an instance to one and releasing one (ADR-0016 § 5).
/// </summary>
public sealed class MachinePoolService(
    IMachinePoolStore pools,
    IPoolMachineStore machines,
    IRoomRegistry rooms,
    IClusterProvisioningSource cluster,
    IAuditEventStore? auditEvents = null,
    IProjectReader? projectReader = null,
    Func<DateTime>? now = null,
    // ADR-0018 Layer 2: the drivers that start this pool's machines. Optional: a service constructed without them reports no traffic and refuses the operations that need a driver
    IMachineProviderRegistry? providers = null,
    // Which game servers a pool's process is. Optional, as 'providers' is: a service constructed without it skips the executor check
    ICloudFunctionStore? functions = null,
    // ADR-0017: a new pool pins the image version it rolls in; this resolves that version's recipe digest (an unconfigured gate when left null)
    ImageVersionGate? images = null,
    // The room types created in this env (matchmaking-config). Optional like 'providers': a service constructed without it accepts any executor slug on PUT
    IMatchmakingEligibility? eligibility = null,
    // Renders a machine's start-up spec and retires a removed or released machine. Null where no reconciler runs
    MachinePoolReconciler? reconciler = null) : IMachinePoolService
{
    /// <summary>
    /// Without a gate, the unconfigured one is used, so creation and version changes still go
    /// through EnsureUsableAsync.
    /// </summary>
    private readonly ImageVersionGate _images = images ?? ImageVersionGate.Unconfigured;
    /// <summary>
    /// The default clock is UTC; every timestamp, window bound and tariff date here comes from this
    /// one source.
    /// </summary>
    private readonly Func<DateTime> _now = now ?? (() => DateTime.UtcNow);

    /// <summary>The consumption view accepts a window of at most this many days.</summary>
    public static readonly TimeSpan MaxConsumptionWindow = TimeSpan.FromDays(400);
    // ADR-0018 § 1: the desired number of machines (0..64).
    public const int MaxDesiredSize = 64;
    /// <summary>ADR-0019 § 2: the ceiling of rooms an operator may reserve per machine.</summary>
    public const int MaxRoomsPerMachine = 1000;
    public const int MaxExecutorSlugLength = 64;
    public const int MaxProviderMachineIdLength = 128;
    public const int MaxImageVersionLength = 128;

    public async Task<MachinePoolConsumptionDto?> GetConsumptionAsync(string projectId, string env, string executorSlug, string pop, DateTime? from, DateTime? to, CancellationToken ct)
    {
        var pool = await FindPoolAsync(projectId, env, executorSlug, pop, ct);
        if (pool is null) return null;
        var requestedAt = _now();
        // A 'to' in the future, or no 'to' at all, is clamped to the current time. For example, a
        // request at 12:00 with to = 18:00 bills until 12:00. Only an earlier 'to' is kept.
        var windowTo = to is { } requestedTo && requestedTo < requestedAt ? requestedTo : requestedAt;
        // Without 'from' the window opens at the pool's creation.
        var windowFrom = from ?? pool.CreatedAt;
        // An empty or reversed window is refused. This includes a 'from' later than now once 'to'
        // has been clamped.
        if (windowFrom >= windowTo) throw DomainException.Validation(new Dictionary<string, string[]>()
        {
            ["from"] = [$"from ({windowFrom:O}) must be earlier than to ({windowTo:O})."],
        });
        // The span is measured after clamping, so a 'to' far in the future does not count against
        // the 400 days.
        if (windowTo - windowFrom > MaxConsumptionWindow) throw DomainException.Validation(new Dictionary<string, string[]>()
        {
            ["to"] = [$"the window may span at most {MaxConsumptionWindow.TotalDays:0} days."],
        });
        var poolMachines = await machines.ListForPoolAsync(pool.Id, ct);
        // ADR-0018 § 4: the machine's own traffic counter, as the provider reports it, is the customer-bandwidth figure. It is read for every live machine with an instance; the total is reported only when each of them answered.
        var provider = providers?.Resolve(pool.Provider);
        var rows = new List<MachineConsumptionDto>(poolMachines.Count);
        long trafficTotal = 0;
        var trafficComplete = true;
        foreach (var machine in poolMachines)
        {
            var (billFrom, billTo, hours) = MachineConsumption.BillableWithin(machine, windowFrom, windowTo);
            long? bytes = null;
            if (MachineStates.IsLive(machine.State) && machine.ProviderMachineId is { } instance)
            {
                // With no driver registry, or no driver for the pool's provider, every such
                // machine yields null bytes and the total becomes incomplete. A null inspection
                // result counts the same way.
                bytes = provider is null ? null : (await provider.InspectAsync(instance, ct))?.TrafficBytes;
                if (bytes is null) trafficComplete = false; else trafficTotal += bytes.Value;
            }
            rows.Add(new MachineConsumptionDto(machine.Id, machine.State, billFrom, billTo, hours, bytes));
        }
        // A pool with no live machine holding an instance reports no traffic total and the source
        // "unavailable", never a zero total. One unanswered machine does the same, so a partial
        // sum is never shown as the total.
        var hasLive = poolMachines.Any(m => MachineStates.IsLive(m.State) && m.ProviderMachineId is not null);
        var complete = hasLive && trafficComplete;
        return new MachinePoolConsumptionDto(projectId, env, pool.ExecutorSlug, pool.Pop, pool.Id, windowFrom, windowTo,
            MachineConsumption.TotalHours(poolMachines, windowFrom, windowTo), complete ? trafficTotal : null,
            complete ? "provider" : "unavailable", rows);
    }

    public async Task<IReadOnlyList<MachinePoolDto>> ListAsync(string projectId, string env, CancellationToken ct)
    {
        var list = new List<MachinePoolDto>();
        foreach (var p in await pools.ListForEnvAsync(projectId, env, ct))
            list.Add(ToDto(p, await machines.ListForPoolAsync(p.Id, ct)));
        return list;
    }

    public async Task<IReadOnlyList<MachinePoolDto>> ListForExecutorAsync(string projectId, string env, string executorSlug, CancellationToken ct)
    {
        var list = new List<MachinePoolDto>();
        foreach (var p in await pools.ListForExecutorAsync(projectId, env, RequireExecutorSlug(executorSlug), ct))
            list.Add(ToDto(p, await machines.ListForPoolAsync(p.Id, ct)));
        return list;
    }

    public async Task<MachinePoolDto?> GetAsync(string projectId, string env, string executorSlug, string pop, CancellationToken ct)
    {
        var p = await FindPoolAsync(projectId, env, executorSlug, pop, ct);
        return p is null ? null : ToDto(p, await machines.ListForPoolAsync(p.Id, ct));
    }

    public async Task<MachinePoolPutOutcome> PutAsync(string projectId, string env, string executorSlug, string pop, MachinePoolPutRequest req, OperatorRef? updatedBy, string? ifMatch, CancellationToken ct)
    {
        var slug = RequireExecutorSlug(executorSlug);
        var point = RequirePop(pop);
        Validate(req);
        var imageVersion = req.ImageVersion.Trim();
        // ADR-0019 § 2: a room on a machine of this pool runs a process of this
        // pool's room type (game_slug = executorSlug), so the slug must NAME one:
        // an entry with no configuration can never attract a room, so it could
        // only ever be dead weight under a desired size the operator pays for.
        await EnsureExecutorAsync(projectId, env, slug, ct);
        var at = _now();
        // PutAsync looks the pool up directly rather than through FindPoolAsync. A cluster that
        // declares no point therefore still lets an existing pool be updated, and only creation is
        // refused, at RequireClusterOffersPoints.
        var existing = await pools.FindAsync(projectId, env, slug, point, ct);
        if (existing is null)
        {
            RequireClusterOffersPools();
            RequireClusterOffersPoints();
            // A pool's machines boot into the provider region of the point they serve (ADR-0016 § 9).
            var region = DeploymentPointPlacement.ProviderRegionFor(cluster, point);
            EnsureRegionMatches(req, region, point);
            // ADR-0018 § 3: the provider and the machine type are the cluster's declared facts (ClusterOptions), not specs an operator fills: a request naming another value is refused, a silence takes the declaration.
            var provider = RequireClusterProvider();
            var machineType = RequireClusterMachineType();
            EnsureClusterFacts(req, provider, machineType);
            await RequireRoomTypeAsync(projectId, env, slug, ct);
            var imageDigest = await _images.EnsureUsableAsync(projectId, provider, slug, imageVersion, ct);
            var created = new MachinePool
            {
                Id = PoolIds.NewPoolId(), ProjectId = projectId, Env = env, Provider = provider, MachineType = machineType, ExecutorSlug = slug,
                DesiredSize = req.DesiredSize, RoomsPerMachine = req.RoomsPerMachine,
                ImageVersion = imageVersion, ImageDigest = imageDigest,
                Region = region, Pop = point, Tariff = req.Tariff ?? MachinePoolTariffs.Entry,
                Phase = "converging", Version = 1, UpdatedBy = updatedBy?.Id, CreatedAt = at, UpdatedAt = at,
            };
            await pools.InsertAsync(created, ct);
            await AuditAsync(projectId, env, "machine_pool.created", created, updatedBy, ct);
            // A fresh pool has no machines yet; the reconciler launches them once it sees the row.
            return new MachinePoolPutOutcome(ToDto(created, []), true);
        }
        // An update checks region, provider and machine type against the values stored on the row,
        // not the cluster's current declaration. A later change of the cluster options therefore
        // does not block updates of pools created before it.
        EnsureRegionMatches(req, existing.Region, point);
        EnsureClusterFacts(req, existing.Provider, existing.MachineType);
        // The If-Match check comes after the fact checks, so a mismatching region, provider or
        // machine type is reported even with a stale tag.
        EnsureOptionalMatch(ifMatch, EntityTag.For(existing.UpdatedAt));
        if (existing.Phase == "destroying") throw DomainException.Conflict("conflict",
            "The pool is being destroyed; wait for the provider to confirm every machine gone (GET answers 404), then create it again.");
        // ADR-0017: only a change of the version resolves the digest again; an unchanged one keeps the digest already pinned.
        var replaceDigest = existing.ImageDigest;
        if (!string.Equals(existing.ImageVersion, imageVersion, StringComparison.Ordinal))
            replaceDigest = await _images.EnsureUsableAsync(projectId, existing.Provider, slug, imageVersion, ct);
        // ADR-0018 Layer 8: a rate change starts a new month's contract; the rate in effect stays on the row until the first of next month (MachinePoolTariffs)
        MachinePoolTariffs.Promote(existing, at);
        ApplyTariff(existing, req.Tariff, at);
        existing.DesiredSize = req.DesiredSize;
        existing.RoomsPerMachine = req.RoomsPerMachine;
        existing.ImageVersion = imageVersion;
        existing.ImageDigest = replaceDigest;
        // Each accepted update bumps the version by one, from 1 at creation.
        existing.Version += 1;
        existing.UpdatedBy = updatedBy?.Id;
        existing.UpdatedAt = at;
        // Racing a DELETE: the destroy wins and the replace learns it lost.
        if (!await pools.ReplaceAsync(existing, ct))
            throw DomainException.Conflict("conflict", "The pool is being destroyed; wait for the provider to confirm every machine gone (GET answers 404), then create it again.");
        await AuditAsync(projectId, env, "machine_pool.updated", existing, updatedBy, ct);
        // False marks an update; creation returns true with an empty machine list.
        return new MachinePoolPutOutcome(ToDto(existing, await machines.ListForPoolAsync(existing.Id, ct)), false);
    }

    public async Task DestroyAsync(string projectId, string env, string executorSlug, string pop, OperatorRef? destroyedBy, string? ifMatch, CancellationToken ct)
    {
        var pool = await FindPoolAsync(projectId, env, executorSlug, pop, ct) ?? throw DomainException.NotFound("Machine pool");
        // The manual-retirement refusal is checked after the pool is found, so an unknown pool
        // answers 404 before it.
        RefuseUnderManualRetirement("destroy a machine pool");
        EnsureOptionalMatch(ifMatch, EntityTag.For(pool.UpdatedAt));
        // The early return comes after the If-Match check, so a stale tag still fails on a pool
        // that is already destroying. A repeated destroy writes no second audit event.
        if (pool.Phase == "destroying") return; // already destroying - idempotent
        var poolMachines = await machines.ListForPoolAsync(pool.Id, ct);
        // Only rooms hosted on live machines block a destroy. Rooms whose host is a dead machine,
        // or that have no host, are ignored.
        var liveIds = poolMachines.Where(m => MachineStates.IsLive(m.State)).Select(m => m.Id).ToHashSet(StringComparer.Ordinal);
        var occupying = (await rooms.ListForEnvAsync(projectId, env, ct)).Count(r => PoolMachineRoomCloser.HostOf(r) is { } id && liveIds.Contains(id));
        if (occupying > 0) throw DomainException.PoolInUse(occupying);
        await pools.SetPhaseAsync(pool.Id, "destroying", null, _now(), ct);
        await AuditAsync(projectId, env, "machine_pool.destroy_requested", pool, destroyedBy, ct);
    }

    public async Task<IReadOnlyList<PoolMachineDto>?> ListMachinesAsync(string projectId, string env, string executorSlug, string pop, CancellationToken ct)
    {
        var pool = await FindPoolAsync(projectId, env, executorSlug, pop, ct);
        if (pool is null) return null;
        // Owner read (ADR-0016 § 5): the whole machine table of the pool, with the number of rooms of this env each machine hosts.
        var poolMachines = await machines.ListForPoolAsync(pool.Id, ct);
        // Rooms with no pool-machine host are dropped; a machine hosting none reads 0 through
        // GetValueOrDefault.
        var roomCounts = (await rooms.ListForEnvAsync(projectId, env, ct))
            .Select(r => (MachineId: PoolMachineRoomCloser.HostOf(r), Room: r))
            .Where(x => x.MachineId is not null)
            .GroupBy(x => x.MachineId!, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal);
        return poolMachines.Select(m => ToDto(m, roomCounts.GetValueOrDefault(m.Id))).ToList();
    }

    /// <summary>A 'manual' office (SCALING-DESIGN § 1) retires machines by operator act only: an operation that retires machines is refused here unless the cluster retires them automatically.</summary>
    private void RefuseUnderManualRetirement(string operation)
    {
        if (cluster.MachineRetirement != MachineRetirementMode.Automatic)
            throw DomainException.MachineRetirementManual(operation);
    }

    /// <summary>A pool runs one declared process (ADR-0016 § 5): the slug states which one, and a slug that does not name a live 'platform-pooled' game_server of this env is refused. With no function store wired the check is skipped.</summary>
    private async Task EnsureExecutorAsync(string projectId, string env, string executorSlug, CancellationToken ct)
    {
        if (functions is null) return;
        var cf = await functions.FindBySlugEnvAsync(projectId, env, executorSlug, ct);
        // A disabled or deleted function is not an executor.
        if (cf is null || cf.Kind != "game_server" || cf.Status is "disabled" or "deleted")
            throw DomainException.Validation(new Dictionary<string, string[]>()
            {
                ["executor_slug"] = [$"'{executorSlug}' is not a live game_server of this project in env '{env}'."],
            });
        var run = ExecutorRun.Of(cf);
        // Only a process declared 'platform-pooled' runs on a pool's machines; any other executor_run is refused where the entry is made.
        if (run != "platform-pooled")
            throw DomainException.ExecutorRunConflict(executorSlug, run,
                "A machine pool runs only a game server declared executor_run: platform-pooled; declare it so first.");
    }

    /// <summary>
    /// Drains one live machine of a pool (ADR-0016 § 5): the machine moves to 'draining' from the state it was read in; a machine that is already draining or no longer live is refused.
    /// </summary>
    public async Task<PoolMachineDto> DrainMachineAsync(string projectId, string env, string executorSlug, string pop, string machineId, OperatorRef? drainedBy, CancellationToken ct)
    {
        var pool = await FindPoolAsync(projectId, env, executorSlug, pop, ct)
            ?? throw DomainException.NotFound("Machine pool");
        var machine = await machines.GetAsync(machineId, ct);
        if (machine is null || !string.Equals(machine.PoolId, pool.Id, StringComparison.Ordinal))
            throw DomainException.NotFound("Pool machine");
        // An already draining machine is refused rather than accepted again. To the caller a
        // repeated drain is a conflict.
        if (!MachineStates.IsLive(machine.State) || machine.State == "draining")
            throw DomainException.InvalidMachineTransition(machine.State, "draining");
        var at = _now();
        var fromState = machine.State;
        // Only from the state read above: a concurrent change between the read and the write makes the drain lose, answered with the state the row then holds
        if (!await machines.TryTransitionAsync(machine.Id, fromState, "draining", at, null, ct))
            throw DomainException.InvalidMachineTransition((await machines.GetAsync(machine.Id, ct))?.State ?? fromState, "draining");
        await AuditMachineAsync(projectId, env, "machine_pool.machine_drain_requested", pool, machine, fromState, "draining", drainedBy, ct);
        // The row is re-read so the answer shows the draining timestamp written by the transition,
        // not the stale copy.
        var drained = await machines.GetAsync(machine.Id, ct);
        return ToDto(drained!, await RoomCountAsync(projectId, env, drained!.Id, ct));
    }

    /// <summary>
    /// Removes one live machine of a pool (ADR-0016 § 6): a machine not yet draining is moved to 'draining' and the pool's desired size shrinks by one; the reconciler, when one runs, then retires the machine.
    /// </summary>
    public async Task<PoolMachineDto> RemoveMachineAsync(string projectId, string env, string executorSlug, string pop, string machineId, OperatorRef? removedBy, CancellationToken ct)
    {
        var pool = await FindPoolAsync(projectId, env, executorSlug, pop, ct)
            ?? throw DomainException.NotFound("Machine pool");
        var machine = await machines.GetAsync(machineId, ct);
        if (machine is null || !string.Equals(machine.PoolId, pool.Id, StringComparison.Ordinal))
            throw DomainException.NotFound("Pool machine");
        // This refusal comes after the pool and machine are found, so a wrong id answers 404 even
        // under manual retirement.
        RefuseUnderManualRetirement("remove a machine");
        // The pool is already being destroyed; a removal here would only race that.
        if (pool.Phase == "destroying") throw DomainException.Conflict("conflict",
            "The pool is being destroyed; every machine of it is already being closed and destroyed.");
        if (!MachineStates.IsLive(machine.State)) throw DomainException.InvalidMachineTransition(machine.State, "dead");
        var at = _now();
        var fromState = machine.State;
        // The desired size shrinks only when this call moves the machine to draining. Removing a
        // machine that was already draining leaves the size unchanged, and a repeated removal does
        // not shrink it twice.
        if (fromState != "draining")
        {
            if (!await machines.TryTransitionAsync(machine.Id, fromState, "draining", at, null, ct))
                throw DomainException.InvalidMachineTransition((await machines.GetAsync(machine.Id, ct))?.State ?? fromState, "dead");
            // The removed machine leaves the desired size one lower.
            await pools.TryShrinkDesiredSizeAsync(pool.Id, removedBy?.Id, at, ct);
        }
        await AuditMachineAsync(projectId, env, "machine_pool.machine_removed", pool, machine, fromState, "dead", removedBy, ct);
        if (reconciler is not null)
            await reconciler.RetireMachineAsync(pool, machine.Id, at, ct);
        var removed = await machines.GetAsync(machine.Id, ct);
        return ToDto(removed!, await RoomCountAsync(projectId, env, removed!.Id, ct));
    }

    public async Task<MachineStartupEnvironmentDto> GetStartupEnvironmentAsync(string projectId, string env, string executorSlug, string pop, string machineId, OperatorRef? requestedBy, CancellationToken ct)
    {
        var (pool, machine) = await PoolMachineAsync(projectId, env, executorSlug, pop, machineId, ct);
        // Only a live machine has a start-up environment (ADR-0016 § 5 step 1).
        if (!MachineStates.IsLive(machine.State)) throw DomainException.NotFound("Pool machine");
        // A missing driver is reported before a missing reconciler.
        var provider = providers?.Resolve(pool.Provider)
            ?? throw DomainException.MachineProviderNotConfigured(pool.Provider);
        // The start-up spec is the reconciler's to render; without one there is none.
        if (reconciler is null) throw DomainException.Conflict("conflict", "This cluster runs no machine pool reconciler, so a machine has no start-up environment.");
        var spec = await reconciler.StartupSpecAsync(pool, machine, _now(), ct);
        var material = provider.RenderStartup(spec)
            ?? throw DomainException.Conflict("conflict", $"The '{pool.Provider}' driver does not render a machine's start-up environment.");
        // Issuing the start-up environment changes no state, so the audit records the same from
        // and to state.
        await AuditMachineAsync(projectId, env, "machine_pool.machine_startup_environment_issued", pool, machine, machine.State, machine.State, requestedBy, ct);
        // Later duplicate keys overwrite earlier ones in the flat map. The text form keeps every
        // pair in order as "key=value\n"; for example, [("A","1"),("B","2")] renders "A=1\nB=2\n".
        var flat = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (key, value) in material.Environment) flat[key] = value;
        return new MachineStartupEnvironmentDto(machine.Id, pool.Id, material.Tags, flat,
            string.Concat(material.Environment.Select(kv => kv.Key + "=" + kv.Value + "\n")), material.UserData);
    }

    public async Task<PoolMachineDto> ReleaseMachineAsync(string projectId, string env, string executorSlug, string pop, string machineId, OperatorRef? releasedBy, CancellationToken ct)
    {
        var (pool, machine) = await PoolMachineAsync(projectId, env, executorSlug, pop, machineId, ct);
        // Only a machine that is still live can be released.
        if (!MachineStates.IsLive(machine.State)) throw DomainException.InvalidMachineTransition(machine.State, "dead");
        var provider = providers?.Resolve(pool.Provider) ?? throw DomainException.MachineProviderNotConfigured(pool.Provider);
        // A failed listing is a provider fault: the release is neither refused nor acknowledged, and the caller retries.
        IReadOnlyList<ProviderMachineRef> tagged;
        // A provider fault answers 503 rather than a refusal, because the release cannot be judged
        // without the listing. Exceptions other than MachineProviderException propagate unchanged.
        try { tagged = await provider.ListAsync(pool.Id, ct); }
        catch (MachineProviderException fault) { throw new DomainException(503, "unavailable", "Service unavailable", $"The provider refused to list this pool's instances ({fault.ErrorCode}); a release is checked against that list, so it waits until the provider answers."); }
        // && binds tighter than ||, so a listed instance matches on the provider id only when this
        // row holds one, and on the platform machine id in every case. A row with no instance can
        // therefore still be held back by a tag carrying its machine id.
        var listed = tagged.FirstOrDefault(r => machine.ProviderMachineId is not null && string.Equals(r.ProviderMachineId, machine.ProviderMachineId, StringComparison.Ordinal)
            || string.Equals(r.MachineId, machine.Id, StringComparison.Ordinal));
        // A release is accepted only once the provider no longer lists the instance under this
        // pool. Any listed match, by either id, refuses it, and the refusal names the instance id
        // the provider reports.
        if (listed is not null) throw DomainException.MachineStillTagged(machine.Id, listed.ProviderMachineId);
        var at = _now();
        // A concurrent change is answered with the state the row holds now.
        if (!await machines.TryReleaseAsync(machine.Id, machine.ProviderMachineId, "released", at, ct))
            throw DomainException.InvalidMachineTransition((await machines.GetAsync(machine.Id, ct))?.State ?? machine.State, "dead");
        await AuditMachineAsync(projectId, env, "machine_pool.machine_released", pool, machine, machine.State, "dead", releasedBy, ct);
        if (reconciler is not null)
            await reconciler.RetireMachineAsync(pool, machine.Id, at, ct);
        var released = await machines.GetAsync(machine.Id, ct);
        return ToDto(released!, await RoomCountAsync(projectId, env, released!.Id, ct));
    }

    public async Task<PoolMachineDto> AttachMachineAsync(string projectId, string env, string executorSlug, string pop, string machineId, string providerMachineId, OperatorRef? attachedBy, CancellationToken ct)
    {
        // The instance id is validated before any store read, so a malformed id answers 400 even
        // for an unknown pool or machine.
        var instance = RequireProviderMachineId(providerMachineId);
        var (pool, machine) = await PoolMachineAsync(projectId, env, executorSlug, pop, machineId, ct);
        if (machine.State != "requested") throw DomainException.InvalidMachineTransition(machine.State, "booting");
        // A requested row that already holds an instance is refused too, so attaching never
        // replaces an instance on a row.
        if (machine.ProviderMachineId is not null) throw DomainException.Conflict("invalid_state_transition",
            $"Machine '{machine.Id}' is requested but already holds instance '{machine.ProviderMachineId}' the platform bought for it; only a row without an instance can be attached.");
        // Exclusive residency (ADR-0024 § 1): the instance is refused while some machine row still holds it, and the conditioned write below closes the seam between the read and the write.
        var heldBy = await PoolMachineClaims.FindLiveClaimAsync(machines, pools, pool.Provider, instance, null, ct);
        // The holding machine's id is disclosed only when it belongs to the same project.
        // Otherwise the refusal says only "of another project".
        if (heldBy is not null) throw DomainException.MachineAlreadyClaimed(instance, string.Equals(heldBy.ProjectId, projectId, StringComparison.Ordinal) ? heldBy.Id : "of another project");
        var at = _now();
        // The write is conditioned on the row, which covers a claim or state change made after the
        // checks above. On failure the error reports the state re-read now, or the one read
        // earlier when the row is gone.
        if (!await machines.TryAttachAsync(machine.Id, instance, at, ct))
            throw DomainException.InvalidMachineTransition((await machines.GetAsync(machine.Id, ct))?.State ?? machine.State, "booting");
        var row = await machines.GetAsync(machine.Id, ct);
        await AuditMachineAsync(projectId, env, "machine_pool.machine_attached", pool, row!, "requested", "booting", attachedBy, ct);
        return ToDto(row!, await RoomCountAsync(projectId, env, row!.Id, ct));
    }

    private static string RequireProviderMachineId(string? providerMachineId)
    {
        var id = providerMachineId?.Trim();
        // The length is measured after trimming, and the trimmed form is what gets stored and
        // compared.
        if (string.IsNullOrEmpty(id) || id.Length > MaxProviderMachineIdLength) throw DomainException.Validation(new Dictionary<string, string[]>()
        {
            ["provider_machine_id"] = [$"provider_machine_id must be the provider's identifier of the instance, 1..{MaxProviderMachineIdLength} characters."],
        });
        return id;
    }

    private async Task<(MachinePool pool, PoolMachine machine)> PoolMachineAsync(string projectId, string env, string executorSlug, string pop, string machineId, CancellationToken ct)
    {
        var pool = await FindPoolAsync(projectId, env, executorSlug, pop, ct) ?? throw DomainException.NotFound("Machine pool");
        var machine = await machines.GetAsync(machineId, ct);
        if (machine is null || !string.Equals(machine.PoolId, pool.Id, StringComparison.Ordinal)) throw DomainException.NotFound("Pool machine");
        return (pool, machine);
    }

    private async Task<int> RoomCountAsync(string projectId, string env, string machineId, CancellationToken ct)
        => (await rooms.ListForEnvAsync(projectId, env, ct)).Count(r => string.Equals(PoolMachineRoomCloser.HostOf(r), machineId, StringComparison.Ordinal));

    private async Task AuditMachineAsync(string projectId, string env, string action, MachinePool pool, PoolMachine machine, string fromState, string toState, OperatorRef? actor, CancellationToken ct)
    {
        // With no audit store wired, machine changes are made without any audit record.
        if (auditEvents is null) return;
        var detail = JsonSerializer.Serialize(new
        {
            pool_id = pool.Id,
            // ADR-0015 § 5: the slug is the function's identity.
            executor_slug = pool.ExecutorSlug,
            pop = pool.Pop,
            machine_id = machine.Id,
            provider_machine_id = machine.ProviderMachineId,
            from_state = fromState,
            to_state = toState,
            actor = actor?.Email ?? "system@operator.example",
        });
        await auditEvents.AddAsync(new AuditEvent
        {
            Id = Ids.New("audit"),
            OrgId = projectReader?.FindOrgId(projectId) ?? "org_unknown",
            UserId = actor?.Id ?? "usr_system",
            UserName = actor?.Name ?? "System",
            Action = action,
            Target = machine.Id,
            Detail = detail,
            At = _now(),
            Context = new AuditContext { ProjectId = projectId, Module = "machine_pool", Env = env },
        }, ct);
    }

    private Task<MachinePool?> FindPoolAsync(string projectId, string env, string executorSlug, string pop, CancellationToken ct)
    {
        // ADR-0017 § 2: a cluster that declares no placement cannot serve the endpoint - the pop segment is refused with a remediation that names the declaration.
        if (cluster.OfferedPoints.Count == 0) throw DomainException.ClusterPopNotDeclared();
        return pools.FindAsync(projectId, env, RequireExecutorSlug(executorSlug), RequirePop(pop), ct);
    }

    /// <summary>The pop segment is the stable public id of a deployment point of the catalogue.</summary>
    private static string RequirePop(string pop)
    {
        if (!PointOfPresence.IsValidId(pop?.Trim())) throw DomainException.Validation(new Dictionary<string, string[]>()
        {
            ["pop"] = ["pop must be a deployment point id of the catalogue served by GET /functions/regions, such as 'fra-1'."],
        });
        return pop!.Trim();
    }

    /// <summary>A cluster that does not offer the 'platform-infra' mode refuses pool creation (ADR-0017 § 5).</summary>
    private void RequireClusterOffersPools()
    {
        if (!cluster.OfferedModes.Contains("platform-infra", StringComparer.Ordinal))
            throw DomainException.ClusterPoolsNotDeclared(cluster.OfferedModes);
    }

    /// <summary>A pool cannot be created on a cluster that declares no point (ADR-0017 § 2): the refusal names a missing region first, otherwise the missing points.</summary>
    private void RequireClusterOffersPoints()
    {
        if (cluster.OfferedPoints.Count > 0) return;
        // A missing region is reported before the missing points, since the points cannot be
        // placed without it.
        if (string.IsNullOrWhiteSpace(cluster.Region)) throw DomainException.ClusterRegionNotDeclared();
        throw DomainException.ClusterPopNotDeclared();
    }

    /// <summary>
    /// The write's 'region' segment is no authority over the point's placement (ADR-0017 § 2) - it must AGREE with it (ADR-0018 § 3)
    /// </summary>
    private static void EnsureRegionMatches(MachinePoolPutRequest req, string region, string pop)
    {
        // A blank region is accepted. A given one is compared trimmed and ordinal, so it must
        // match case exactly.
        if (!string.IsNullOrWhiteSpace(req.Region) && !string.Equals(req.Region.Trim(), region, StringComparison.Ordinal))
            throw DomainException.PoolRegionMismatch(req.Region!.Trim(), region, pop);
    }

    private static string RequireExecutorSlug(string? executorSlug)
    {
        // Whitespace-only slugs are refused, and the length is measured after trimming, so
        // surrounding spaces do not count against the 64.
        if (string.IsNullOrWhiteSpace(executorSlug) || executorSlug.Trim().Length > MaxExecutorSlugLength) throw DomainException.Validation(new Dictionary<string, string[]>()
        {
            ["executor_slug"] = [$"executor_slug must be 1..{MaxExecutorSlugLength} characters."],
        });
        return executorSlug.Trim();
    }

    private string RequireClusterProvider()
    {
        var provider = cluster.Provider?.Trim();
        // A declared provider must also be one the platform knows; an unknown name is treated as
        // undeclared.
        if (string.IsNullOrEmpty(provider) || !MachineProviders.IsKnown(provider))
            throw DomainException.ClusterProviderNotDeclared();
        return provider;
    }

    private string RequireClusterMachineType()
    {
        var machineType = cluster.MachineType?.Trim();
        if (string.IsNullOrEmpty(machineType)) throw DomainException.ClusterMachineTypeNotDeclared();
        return machineType;
    }

    /// <summary>ADR-0018 § 3: provider and machine type are the cluster's declared facts - a request naming anything else than the declaration is a mistake at write time, a silence takes the declaration.</summary>
    private static void EnsureClusterFacts(MachinePoolPutRequest req, string provider, string machineType)
    {
        if (!string.IsNullOrWhiteSpace(req.Provider) && !string.Equals(req.Provider.Trim(), provider, StringComparison.Ordinal))
            throw DomainException.PoolProviderMismatch(req.Provider!.Trim(), provider);
        if (!string.IsNullOrWhiteSpace(req.MachineType) && !string.Equals(req.MachineType.Trim(), machineType, StringComparison.Ordinal))
            throw DomainException.PoolMachineTypeMismatch(req.MachineType!.Trim(), machineType);
    }

    /// <summary>Optional on this endpoint (ADR-0005 § 4): an absent or blank header writes                      unconditionally; a present one must match the pool's current validator.</summary>
    private static void EnsureOptionalMatch(string? ifMatch, string currentETag)
    {
        if (string.IsNullOrWhiteSpace(ifMatch)) return;
        EntityTag.EnsureRequiredMatch(ifMatch, currentETag);
    }

    private static void Validate(MachinePoolPutRequest req)
    {
        var errors = new Dictionary<string, string[]>(StringComparer.Ordinal);
        // Ranges are inclusive: desired size 0..64 and rooms per machine 1..1000. All failing
        // fields are collected and reported in one error.
        if (req.DesiredSize is < 0 or > MaxDesiredSize) errors["desired_size"] = [$"desired_size must be between 0 and {MaxDesiredSize}."];
        if (req.RoomsPerMachine is < 1 or > MaxRoomsPerMachine) errors["rooms_per_machine"] = [$"rooms_per_machine must be between 1 and {MaxRoomsPerMachine}."];
        // A null image version is caught here, which is what makes the Trim in PutAsync safe to
        // call.
        if (string.IsNullOrWhiteSpace(req.ImageVersion) || req.ImageVersion.Trim().Length > MaxImageVersionLength)
            errors["image_version"] = [$"image_version must be 1..{MaxImageVersionLength} characters."];
        if (req.Tariff is { } tariff && !MachinePoolTariffs.IsKnown(tariff))
            errors["tariff"] = [$"tariff must be one of {string.Join(", ", MachinePoolTariffs.All)} (CCU)."];
        if (errors.Count > 0) throw DomainException.Validation(errors);
    }

    /// <summary>Applies a requested rate against the one the contract currently names (ADR-0018 Layer 8): an absent tariff changes nothing; one equal to the current rate withdraws a pending change; any other becomes a pending change that takes effect on the first of the next month.</summary>
    private static void ApplyTariff(MachinePool pool, int? requested, DateTime at)
    {
        // The row's Tariff is first set to the rate in effect, so the comparison below and the
        // write are against that rate.
        pool.Tariff = MachinePoolTariffs.CurrentOf(pool);
        if (requested is not { } tariff) return;
        // Re-requesting the rate already in effect cancels a pending change. Requesting any other
        // rate replaces the pending one and moves its start to the first of the month after 'at'.
        if (tariff == pool.Tariff)
        {
            pool.PendingTariff = null;
            pool.PendingTariffEffectiveFrom = null;
            return;
        }
        pool.PendingTariff = tariff;
        pool.PendingTariffEffectiveFrom = MachinePoolTariffs.FirstOfNextMonth(at);
    }

    /// <summary>A room type (ADR-0019): a pool's executor slug names the game_server function whose process every room on the pool's machines runs (ADR-0016 § 1). A slug without a room configuration is refused, so the typo is caught where the operator is, not on the first room after boot.</summary>
    private async Task RequireRoomTypeAsync(string projectId, string env, string executorSlug, CancellationToken ct)
    {
        if (eligibility is null) return;
        if (await eligibility.GetConfigAsync(new RoomScope(projectId, env, executorSlug), ct) is not null) return;
        throw DomainException.Validation(new Dictionary<string, string[]>()
        {
            ["executor_slug"] = [$"'{executorSlug}' is not a room type of this project+env: no game_server function with a room configuration answers to that slug. Create the room configuration first (POST /matchmaking-config/{{slug}}/room-configuration)."],
        });
    }

    private async Task AuditAsync(string projectId, string env, string action, MachinePool pool, OperatorRef? actor, CancellationToken ct)
    {
        // With no audit store wired, pool changes are made without any audit record.
        if (auditEvents is null) return;
        var detail = JsonSerializer.Serialize(new
        {
            pool_id = pool.Id,
            provider = pool.Provider,
            machine_type = pool.MachineType,
            // ADR-0015 § 5: the slug is the function's identity.
            executor_slug = pool.ExecutorSlug,
            desired_size = pool.DesiredSize,
            rooms_per_machine = pool.RoomsPerMachine,
            image_version = pool.ImageVersion,
            image_digest = string.IsNullOrEmpty(pool.ImageDigest) ? null : pool.ImageDigest,
            region = pool.Region,
            pop = pool.Pop,
            tariff = MachinePoolTariffs.CurrentOf(pool),
            pending_tariff = pool.PendingTariff is { } pending && pool.PendingTariffEffectiveFrom is { } effectiveFrom
                ? new { value = pending, effective_from = effectiveFrom } : null,
            phase = pool.Phase,
            version = pool.Version,
            actor = actor?.Email ?? "system@operator.example"
        });
        await auditEvents.AddAsync(new AuditEvent
        {
            Id = Ids.New("audit"),
            // ADR-0015: the org is resolved from the project.
            OrgId = projectReader?.FindOrgId(projectId) ?? "org_unknown",
            UserId = actor?.Id ?? "usr_system",
            UserName = actor?.Name ?? "System",
            Action = action,
            Target = pool.Id,
            Detail = detail,
            At = _now(),
            Context = new AuditContext { ProjectId = projectId, Module = "machine_pool", Env = env }
        }, ct);
    }

    internal static PoolMachineDto ToDto(PoolMachine m, int roomCount)
        => new(
            m.Id, m.PoolId, m.State, m.ProviderMachineId,
            m.ImageVersion, string.IsNullOrEmpty(m.ImageDigest) ? null : m.ImageDigest,
            roomCount,
            m.LastError,
            m.RequestedAt, m.BootingAt, m.ReadyAt, m.InRotationAt, m.DrainingAt, m.DeadAt, m.UplinkLostAt,
            // Every report the host ever made, ordered as they happened
            m.StartupReports.OrderBy(r => r.At)
                .Select(r => new StartupReportDto(r.Phase, r.Status, r.ExitCode, r.Detail, r.At, r.Source)).ToList(),
            // ADR-0023 C1: the whole table when one was reported; null is 'never reported', the empty table 'reported nothing running'
            m.ProcessesReportedAt is null ? null : m.Processes
                .Select(process => new MachineProcessDto(process.DeploymentId, process.RoomName,
                    process.ImageVersion, string.IsNullOrEmpty(process.ImageDigest) ? null : process.ImageDigest)).ToList());

    private MachinePoolDto ToDto(MachinePool p, IReadOnlyList<PoolMachine> poolMachines)
    {
        // The tariff figures are evaluated at the current clock rather than read straight off the
        // row.
        var (tariff, pendingTariff, pendingEffectiveFrom) = MachinePoolTariffs.EffectiveAt(p, _now());
        return new(
            p.Id, p.ProjectId, p.Env, p.Provider, p.MachineType, p.ExecutorSlug,
            p.DesiredSize, p.RoomsPerMachine,
            p.ImageVersion, NullIfEmpty(p.ImageDigest), p.Region, NullIfEmpty(p.Pop), p.Phase,
            // The live machines, then the live ones not draining that hold the pool's version.
            poolMachines.Count(m => MachineStates.IsLive(m.State)),
            poolMachines.Count(m => MachineStates.IsLive(m.State) && m.State != "draining" && MachinePoolPlacement.HoldsPoolVersion(m, p)),
            p.LastError, p.Version, p.CreatedAt, p.UpdatedAt, p.UpdatedBy,
            // ADR-0023 C1: the count of live machines' processes on a version other than the pool's
            poolMachines.Where(m => MachineStates.IsLive(m.State)).Sum(m => ProcessesOnOlderVersion(m, p)),
            tariff, pendingTariff is { } pending && pendingEffectiveFrom is { } effectiveFrom ? new(pending, effectiveFrom) : null);
    }

    /// <summary>ADR-0023 C1: the number of a machine's processes on a version other than the pool's. Before any report (ProcessesReportedAt null) an in_rotation machine not holding the pool's version counts as one, any other as none.</summary>
    private static int ProcessesOnOlderVersion(PoolMachine m, MachinePool p)
        => m.ProcessesReportedAt is null
            ? (m.State == "in_rotation" && !MachinePoolPlacement.HoldsPoolVersion(m, p) ? 1 : 0)
            : m.Processes.Count(process => !MachinePoolPlacement.RunsPoolVersion(process, p));

    private static string? NullIfEmpty(string? value) => string.IsNullOrEmpty(value) ? null : value;
}
