using System.Text.Json;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Provisioning;
using VelbeTec.Platform.Domain.Common;
using VelbeTec.Platform.Domain.Provisioning;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>Where one placed room landed and, when it started a process, the deployment recorded for it.</summary>
/// <param name="InstanceId">
/// The stable instance identity the live connection is keyed by: a machine's for a long-running room
/// host, the launch's own identity for a pooled process.
/// </param>
/// <param name="ProcessDeploymentId">
/// The deployment recorded for the room's own process; null for a room a long-running host took itself.
/// </param>
public sealed record PooledRoomPlacement(string InstanceId, string RoomName, string Region, string? Pop = null,
    string? ProcessDeploymentId = null)
{
    public bool StartsAProcess => ProcessDeploymentId is not null;
}

/// <summary>Places a room on a connected pool host, asking the least loaded candidates in turn.</summary>
public sealed class PooledRoomLauncher : IPooledRoomLauncher
{
    private readonly IMachinePoolStore _pools;
    private readonly IPoolMachineStore _machines;
    private readonly IRoomRegistry _rooms;
    private readonly IRoomCreationGateway _gateway;
    private readonly TimeSpan _roomCreateTimeout;
    private readonly IDeploymentRecordStore? _deployments;
    private readonly ILaunchCredentialIssuer? _credentials;
    private readonly Func<string> _newDeploymentId;
    private readonly Func<DateTimeOffset> _now;
    private readonly ImageVersionGate? _images;

    public const int MaxRoomNameAttempts = 3;
    public const int MaxCandidatesAsked = 3;
    public const string ProcessDeploymentIdPrefix = "dpp_";

    public PooledRoomLauncher(IMachinePoolStore pools, IPoolMachineStore machines,
        IRoomRegistry rooms, IRoomCreationGateway gateway, TimeSpan roomCreateTimeout,
        IDeploymentRecordStore? deployments = null, ILaunchCredentialIssuer? credentials = null,
        Func<string>? newDeploymentId = null, Func<DateTimeOffset>? now = null, ImageVersionGate? images = null)
    {
        _pools = pools;
        _machines = machines;
        _rooms = rooms;
        _gateway = gateway;
        _roomCreateTimeout = roomCreateTimeout;
        _deployments = deployments;
        _credentials = credentials;
        _images = images;
        // HostsAsync looks up a deployment only for an instance id that starts with
        // ProcessDeploymentIdPrefix. An injected generator without that prefix leaves its launches
        // unrecognised as hosts.
        _newDeploymentId = newDeploymentId ?? (() => ProcessDeploymentIdPrefix + Guid.NewGuid().ToString("N"));
        _now = now ?? (() => DateTimeOffset.UtcNow);
    }

    public async Task<PooledRoomPlacement> PlaceAsync(
        RoomScope scope, string? region, Func<string> newRoomName,
        JsonElement? attributes, LaunchOrigin origin, CancellationToken ct)
    {
        var allPools = await _pools.ListForExecutorAsync(scope.ProjectId, scope.Env, scope.FunctionSlug, ct);
        // Destroying pools are dropped. The error tells "no pool at all" apart from "every pool is
        // destroying".
        var livePools = allPools.Where(p => p.Phase != "destroying").ToList();
        if (livePools.Count == 0) throw allPools.Count == 0
            ? DomainException.RoomHostNoMachinePool(scope.FunctionSlug, hostingMode: null)
            : DomainException.RoomHostPoolDestroying(scope.FunctionSlug);

        // A blank region counts as no region. Otherwise it is trimmed and matched to Pop
        // case-sensitively.
        var requestedPop = string.IsNullOrWhiteSpace(region) ? null : region.Trim();
        var pools = requestedPop is null ? livePools
            : livePools.Where(p => string.Equals(p.Pop, requestedPop, StringComparison.Ordinal)).ToList();
        if (pools.Count == 0)
        {
            var available = string.Join(", ", livePools.Select(p => $"'{p.Pop}'"));
            throw new DomainException(503, "region_unavailable", "Region unavailable",
                $"This game server has no pool at deployment point '{requestedPop}'; it runs at {available}. "
                + "Omit region to be placed by load, or name one of its points.");
        }

        // Both maps are keyed by machine id. Later lookups go through hosts[id].Id, so a process
        // instance takes the pool and ceiling of the machine hosting it.
        var poolOf = new Dictionary<string, MachinePool>(StringComparer.Ordinal);
        var eligible = new Dictionary<string, PoolMachine>(StringComparer.Ordinal);
        foreach (var pool in pools)
        {
            foreach (var m in await _machines.ListForPoolAsync(pool.Id, ct))
            {
                if (!MachinePoolPlacement.IsEligible(m, pool)) continue;
                poolOf[m.Id] = pool;
                eligible[m.Id] = m;
            }
        }

        // Whole seconds, rounded up for the error messages, e.g. 2.5s is reported as 3.
        var secondsArg = (int)Math.Ceiling(_roomCreateTimeout.TotalSeconds);
        var hosts = await HostsAsync(scope, eligible, ct);

        var connected = hosts.Keys.ToList();
        if (connected.Count == 0) throw DomainException.RoomHostNoMachineReady(scope.FunctionSlug, secondsArg);

        var liveRooms = await _rooms.ListAsync(scope, ct);
        // Least loaded first, and only hosts below their pool's RoomsPerMachine. At most
        // MaxCandidatesAsked, 3, are asked.
        var candidates = RoomHostSelection.OrderByLoad(connected, liveRooms)
            .Where(id => RoomHostSelection.LoadOf(id, liveRooms) < poolOf[hosts[id].Id].RoomsPerMachine)
            .Take(MaxCandidatesAsked)
            .ToList();
        // Every live instance is at its ceiling — the room is refused rather than placed on top of the
        // rooms already running there.
        if (candidates.Count == 0) throw DomainException.RoomHostCapacityExhausted(
            scope.FunctionSlug, connected.Count, secondsArg);

        // Starts true and candidates is never empty here, so it stays true only if every host
        // answered room_quota_exceeded.
        var everyAnswerWasQuota = true;
        var anySilence = false;
        var refusals = new List<string>();
        var roomName = "";
        foreach (var instanceId in candidates)
        {
            var host = hosts[instanceId];
            var pool = poolOf[host.Id];
            var (mintedName, answer, processDeploymentId) =
                await AskAsync(scope, pool, host, instanceId, newRoomName, attributes, origin, ct);
            // Keeps the last minted name for the unanswered error below.
            roomName = mintedName;
            if (answer.Outcome == RoomCreateRequestOutcome.Ok)
                return new PooledRoomPlacement(instanceId, mintedName, pool.Region, pool.Pop, processDeploymentId);
            if (answer.Outcome is RoomCreateRequestOutcome.Unreachable or RoomCreateRequestOutcome.Timeout) { anySilence = true; everyAnswerWasQuota = false; continue; }
            // A content refusal ends placement at once, and no further host is asked.
            if (answer.Reason == "content_refused") throw DomainException.RoomRefused(mintedName, answer.Detail);
            refusals.Add(answer.Reason ?? "refused");
            if (answer.Reason != "room_quota_exceeded") everyAnswerWasQuota = false;
        }

        // Precedence: all quota refusals mean capacity exhausted; otherwise any silence means
        // unanswered; otherwise the collected refusals are reported.
        if (everyAnswerWasQuota)
            throw DomainException.RoomHostCapacityExhausted(scope.FunctionSlug, connected.Count, secondsArg);
        if (anySilence)
            throw DomainException.RoomCreateUnanswered(roomName, candidates.Count, secondsArg);
        throw DomainException.RoomHostsRefused(scope.FunctionSlug, refusals, secondsArg);
    }

    /// <summary>
    /// The instances that can take a message right now, keyed to the pool machine the catalog knows
    /// for each: a long-running host's own identity, or a process the catalog records as pooled, not
    /// yet bound to a room, still deploying or running, and hosted on one of the eligible machines.
    /// </summary>
    private async Task<Dictionary<string, PoolMachine>> HostsAsync(
        RoomScope scope, IReadOnlyDictionary<string, PoolMachine> eligible, CancellationToken ct)
    {
        var hosts = new Dictionary<string, PoolMachine>(StringComparer.Ordinal);
        var connected = _gateway.ListRoomCreateCapableInstanceIds(scope.ProjectId, scope.Env, scope.FunctionSlug);
        foreach (var instanceId in connected)
        {
            if (eligible.TryGetValue(instanceId, out var machine)) { hosts[instanceId] = machine; continue; }
            // Without a deployment store, only machine identities can be hosts.
            if (_deployments is null || !instanceId.StartsWith(ProcessDeploymentIdPrefix, StringComparison.Ordinal)) continue;
            var deployment = await _deployments.GetAsync(instanceId, ct);
            // Only a pooled process that is not yet bound to a room and is still deploying or
            // running can take a new room.
            if (deployment is not { IsPooledProcess: true } || deployment.ExpectedRoomName is not null
                || deployment.State is not (DeploymentState.Launched or DeploymentState.Registered)) continue;
            // The process is keyed to its hosting machine, and only if that machine is eligible.
            if (eligible.TryGetValue(deployment.MachineId, out var host)) hosts[instanceId] = host;
        }

        return hosts;
    }

    /// <summary>
    /// Asks one instance for a room under a freshly minted name. A <c>room_name_conflict</c> refusal is
    /// asked once more under a new name; any other answer is returned as it stands.
    /// </summary>
    private async Task<(string RoomName, RoomCreateRequestResult Answer, string? DeploymentId)> AskAsync(
        RoomScope scope, MachinePool pool, PoolMachine host, string instanceId, Func<string> newRoomName,
        JsonElement? attributes, LaunchOrigin origin, CancellationToken ct)
    {
        var startsAProcess = _gateway.DeclaresProcessLaunch(scope.ProjectId, scope.Env, scope.FunctionSlug, instanceId);
        // Refuses before any name is minted or launch recorded, since a process host needs both
        // stores.
        if (startsAProcess && (_deployments is null || _credentials is null))
            throw new DomainException(503, "room_host_unavailable", "Room host unavailable",
                $"Machine '{instanceId}' starts a process per room, but this platform cannot mint the process its identity "
                + "(no deployment record store or credential issuer is configured).");

        var roomName = await MintRoomNameAsync(scope, newRoomName, ct);
        var (answer, deploymentId) = await AskOnceAsync(scope, pool, host, instanceId, roomName, attributes, startsAProcess, origin, ct);
        // Only one retry, and only for a name conflict. The second answer is returned whatever it
        // is.
        if (answer.Outcome == RoomCreateRequestOutcome.Error && answer.Reason == "room_name_conflict")
        {
            roomName = await MintRoomNameAsync(scope, newRoomName, ct);
            (answer, deploymentId) = await AskOnceAsync(scope, pool, host, instanceId, roomName, attributes, startsAProcess, origin, ct);
        }

        return (roomName, answer, deploymentId);
    }

    /// <summary>
    /// One ask toward one instance. For an instance that <em>starts a process</em> per room, the
    /// launch is minted and recorded before the host is asked, and marked failed when the room was
    /// not created. No other instance pays for a process it will never start.
    /// </summary>
    private async Task<(RoomCreateRequestResult Answer, string? DeploymentId)> AskOnceAsync(
        RoomScope scope, MachinePool pool, PoolMachine host, string instanceId, string roomName,
        JsonElement? attributes, bool startsAProcess, LaunchOrigin origin, CancellationToken ct)
    {
        if (!startsAProcess)
        {
            var direct = await _gateway.RequestRoomCreateAsync(scope.ProjectId, scope.Env, scope.FunctionSlug,
                instanceId, roomName, attributes, _roomCreateTimeout, ct);
            return (direct, null);
        }

        // The launch is minted and recorded before the ask, so the record already exists by the
        // time the host acts on the credential.
        var deploymentId = _newDeploymentId();
        var credential = _credentials!.Issue(scope, deploymentId, roomName);
        var imageRef = ImageRefs.For(_images, scope.ProjectId, scope.FunctionSlug,
            host.ImageVersion, host.ImageDigest);
        await _deployments!.RecordPooledProcessAsync(
            scope, deploymentId, roomName, instanceId, pool.Region, _now(), ct, imageRef, origin);

        var started = new RoomLaunchCredential(deploymentId, credential.DeploymentToken, imageRef);
        var answer = await _gateway.RequestRoomCreateAsync(
            scope.ProjectId, scope.Env, scope.FunctionSlug, instanceId, roomName, attributes,
            started, _roomCreateTimeout, ct);
        // Any answer but Created marks the launch failed. Its id is still returned, but PlaceAsync
        // uses it only on Created.
        if (answer.Outcome != RoomCreateRequestOutcome.Ok)
        {
            var detail = answer.Outcome is RoomCreateRequestOutcome.Unreachable or RoomCreateRequestOutcome.Timeout ? "room_create unanswered" : answer.Reason;
            await _deployments.MarkFailedAsync(deploymentId, _now(), ct, null, detail);
        }

        return (answer, deploymentId);
    }

    private async Task<string> MintRoomNameAsync(RoomScope scope, Func<string> newRoomName, CancellationToken ct)
    {
        // The do-while always mints at least one name. After 3 tries the last name is returned
        // even if still taken, and the host may then answer room_name_conflict.
        int attempt = 0;
        string roomName;
        do
        {
            roomName = newRoomName();
            attempt++;
        } while (attempt < MaxRoomNameAttempts && await _rooms.GetAsync(scope, roomName, ct) is not null);

        return roomName;
    }
}
