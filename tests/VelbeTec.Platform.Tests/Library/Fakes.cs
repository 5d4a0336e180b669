/*
 * In-memory fakes for the platform's ports, used by the library tests to drive application
 * services. Most fakes derive from Fake<T>, whose Port property wraps the fake in a PortProxy<T>
 * that routes each interface call to the fake's public method with the same name and argument
 * count; the others implement their interface directly. Each fake keeps its state in public
 * collections or properties that a test seeds before a call and inspects afterwards, and some take
 * an answer or failure setting that shapes their replies. FakeMatchmaking works on the FakeRooms
 * instance it is given, so a room it closes is seen through that FakeRooms.
 */
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.Json;
using VelbeTec.Platform.Application.AuditLog;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Matchmaking;
using VelbeTec.Platform.Application.Organization;
using VelbeTec.Platform.Application.Projects;
using VelbeTec.Platform.Application.Provisioning;
using VelbeTec.Platform.Application.StateAuthority;
using VelbeTec.Platform.Domain.Functions;
using VelbeTec.Platform.Domain.Organization;
using VelbeTec.Platform.Domain.Provisioning;

namespace VelbeTec.Platform.Tests.Library.Fakes;

/// <summary>
/// A port handed to the code under test: each call goes to the fake's public method of the same name and
/// arity, so a fake holds only the members these tests reach; any other call fails loudly.
/// </summary>
public class PortProxy<T> : DispatchProxy where T : class
{
    /// <summary>
    /// Set once by Over right after the proxy is created; every later call is dispatched to this
    /// object.
    /// </summary>
    private object _fake = null!;

    /// <summary>
    /// DispatchProxy.Create builds the proxy itself, so the target cannot be passed in and is
    /// assigned afterwards through a cast back to PortProxy&lt;T&gt;.
    /// </summary>
    public static T Over(object fake)
    {
        var port = Create<T, PortProxy<T>>();
        ((PortProxy<T>)(object)port)._fake = fake;
        return port;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        // Matching uses only the name and the argument count, not parameter types, so if a fake
        // has two public methods with the same name and count, the first one reflection returns is
        // called. A call with no arguments counts as zero. A port member the fake lacks throws
        // NotSupportedException naming the interface and member.
        var target = _fake.GetType().GetMethods().FirstOrDefault(m => m.Name == method!.Name && m.GetParameters().Length == (args?.Length ?? 0))
            ?? throw new NotSupportedException($"{typeof(T).Name}.{method!.Name} is not used by these tests");
        // Reflection wraps anything the fake throws in TargetInvocationException; rethrowing the
        // inner exception through ExceptionDispatchInfo keeps its own type and stack trace, so a
        // test expecting, say, KeyNotFoundException sees that type.
        try { return target.Invoke(_fake, args); }
        catch (TargetInvocationException ex) { ExceptionDispatchInfo.Throw(ex.InnerException!); throw; }
    }
}

/// <summary>The base of a fake that stands behind port <typeparamref name="T"/>.</summary>
public abstract class Fake<T> where T : class
{
    private T? _port;
    /// <summary>
    /// The proxy is built on the first read and cached, so every read of Port returns the same
    /// object, bound to this fake.
    /// </summary>
    public T Port => _port ??= PortProxy<T>.Over(this);
}

/// <summary>An in-memory ownership record: every write is a compare-and-swap against the held tuple.</summary>
public sealed class FakeOwnershipStore : Fake<IAuthorityOwnershipStore>
{
    private readonly object _gate = new();
    /// <summary>
    /// Starts as a released record at generation 0, so the first acquire must pass in exactly this
    /// value as its observation.
    /// </summary>
    public OwnershipTuple Record { get; set; } = new("", 0, 0, Released: true);
    /// <summary>Commits the next renewal but answers as if it had not.</summary>
    public bool LoseNextRenewalAnswer { get; set; }

    /// <summary>
    /// Returns the held record as is; callers pass it back to the Try methods as their expected
    /// value.
    /// </summary>
    public Task<OwnershipTuple> ObserveAsync(string domain, CancellationToken ct) { lock (_gate) return Task.FromResult(Record); }

    public Task<OwnershipTuple> TryAcquireAsync(string domain, OwnershipTuple observed, string owner, CancellationToken ct)
    {
        lock (_gate)
        {
            // Record equality compares every field, so an observation that differs in owner,
            // generation, renewal count or released flag loses the swap and gets null.
            if (Record != observed) return Task.FromResult<OwnershipTuple>(null!);
            // A successful acquire advances the generation by one and restarts the renewal count:
            // a record at generation 3 becomes generation 4, renewal 0, not released, held by the
            // new owner.
            Record = new OwnershipTuple(owner, Record.Generation + 1, 0, false);
            return Task.FromResult(Record);
        }
    }

    public Task<OwnershipTuple> TryRenewAsync(string domain, OwnershipTuple held, CancellationToken ct)
    {
        lock (_gate)
        {
            if (Record != held) return Task.FromResult<OwnershipTuple>(null!);
            // Since held equals Record here, this only bumps RenewalSequence, for example from 2
            // to 3.
            Record = held with { RenewalSequence = held.RenewalSequence + 1 };
            // The flag is read and cleared under the same lock, so only one renewal loses its
            // answer. The record has still advanced, so the caller's copy no longer matches and a
            // further renew with it returns null.
            var lost = LoseNextRenewalAnswer;
            LoseNextRenewalAnswer = false;
            return Task.FromResult(lost ? null! : Record);
        }
    }

    public Task<bool> TryReleaseAsync(string domain, OwnershipTuple held, CancellationToken ct)
    {
        lock (_gate)
        {
            if (Record != held) return Task.FromResult(false);
            // Release keeps owner and generation and only sets Released, so a later acquire must
            // observe this released tuple to take over.
            Record = Record with { Released = true };
            return Task.FromResult(true);
        }
    }

}


public sealed class FakeOrgStore : IOrgStore
{
    /// <summary>
    /// Keyed by organization and user; a pair with no entry returns a null role.
    /// </summary>
    public Dictionary<(string Org, string User), string> Roles { get; } = new();
    public Task<string?> FindMemberRoleAsync(string orgId, string userId, CancellationToken ct) =>
        Task.FromResult(Roles.TryGetValue((orgId, userId), out var role) ? role : null);
}

public sealed class FakeRooms : Fake<IRoomRegistry>
{
    public List<RoomEntry> Rooms { get; } = [];
    public List<string> HeldClosing { get; } = [];
    /// <summary>
    /// Builds and stores the entry and returns it so a test can adjust it further, for example
    /// marking it closing; instance, machine and registration time stay null unless given.
    /// </summary>
    public RoomEntry Add(RoomScope s, string name, string? instance = null, string? machine = null, DateTimeOffset? registeredAt = null)
    {
        var r = new RoomEntry { ProjectId = s.ProjectId, Env = s.Env, FunctionSlug = s.FunctionSlug, RoomName = name, InstanceId = instance, MachineId = machine, RegisteredAt = registeredAt };
        Rooms.Add(r);
        return r;
    }
    public Task<bool> MarkClosingAsync(RoomScope scope, string roomName, DateTimeOffset now, CancellationToken ct)
    {
        var r = Rooms.FirstOrDefault(x => x.Scope == scope && x.RoomName == roomName);
        // Only the first call for a room that exists and is not yet closing succeeds and stamps
        // ClosedAt; repeat calls or unknown rooms return false and change nothing.
        if (r is null || r.Closing) return Task.FromResult(false);
        r.Closing = true;
        r.ClosedAt = now;
        return Task.FromResult(true);
    }
    /// <summary>
    /// True when at least one entry with that scope and name was removed.
    /// </summary>
    public Task<bool> RemoveAsync(RoomScope scope, string roomName, CancellationToken ct) => Task.FromResult(Rooms.RemoveAll(x => x.Scope == scope && x.RoomName == roomName) > 0);
    /// <summary>
    /// Matches project and environment only, so rooms of every function in that environment are
    /// returned.
    /// </summary>
    public Task<IReadOnlyList<RoomEntry>> ListForEnvAsync(string projectId, string env, CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<RoomEntry>>(Rooms.Where(x => x.ProjectId == projectId && x.Env == env).ToList());
    public Task<IReadOnlyList<RoomEntry>> ListAsync(RoomScope scope, CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<RoomEntry>>(Rooms.Where(r => r.Scope == scope).ToList());
    public Task<RoomEntry?> GetAsync(RoomScope scope, string roomName, CancellationToken ct) =>
        Task.FromResult(Rooms.FirstOrDefault(r => r.Scope == scope && r.RoomName == roomName));
    /// <summary>
    /// Always succeeds and only records the room name; the room entry itself is not changed.
    /// </summary>
    public Task<bool> HoldClosingWhileHeartbeatingAsync(RoomScope scope, string roomName, CancellationToken ct)
    {
        HeldClosing.Add(roomName);
        return Task.FromResult(true);
    }
}

public sealed class FakeEligibility(MatchmakingConfig? config) : Fake<IMatchmakingEligibility>
{
    /// <summary>
    /// Every scope gets the same configuration given at construction, which may be null.
    /// </summary>
    public Task<MatchmakingConfig?> GetConfigAsync(RoomScope scope, CancellationToken ct) => Task.FromResult(config);
}

public sealed class FakeSecrets : Fake<ISecretStore>
{
    public List<Secret> Secrets { get; } = [];
    public Task<IReadOnlyList<Secret>> ListAsync(string projectId, string env, CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<Secret>>(Secrets.Where(s => s.ProjectId == projectId && s.Env == env).ToList());
}

/// <summary>An orchestrator that deploys into the requested region, or fails with the kind it is given.</summary>
public sealed class FakeOrchestrator : IGameServerOrchestrator
{
    public OrchestratorFailureKind? FailWith { get; set; }
    public List<OrchestratorLaunchRequest> Requests { get; } = [];
    public Task<OrchestratorLaunchResult> LaunchAsync(OrchestratorLaunchRequest request, CancellationToken ct)
    {
        Requests.Add(request);
        // The request is recorded before the failure check, so failed launches also appear in
        // Requests.
        if (FailWith is { } kind) throw new OrchestratorLaunchException(kind, "upstream said no");
        // The deployment id is the room name with an edg- prefix and the region is echoed back, so
        // launching room-1 yields edg-room-1.
        return Task.FromResult(new OrchestratorLaunchResult("edg-" + request.RoomName, request.Region));
    }
}

/// <summary>One pending launch per scope; a second is refused until released.</summary>
public sealed class FakeReservations : Fake<ILaunchReservationStore>
{
    public Dictionary<RoomScope, LaunchReservation> Held { get; } = new();
    public int Releases { get; private set; }
    public Task<LaunchReservationTake> TryReserveAsync(RoomScope scope, LaunchOrigin origin, string? requestedByPlayerId, DateTimeOffset now, TimeSpan ttl, CancellationToken ct)
    {
        // An existing reservation blocks only while ExpiresAt is later than now; one expiring
        // exactly now is replaced.
        if (Held.TryGetValue(scope, out var held) && held.ExpiresAt > now)
            return Task.FromResult(new LaunchReservationTake(LaunchReservationOutcome.Refused, null));
        // The new reservation runs from now to now plus ttl and overwrites any expired one for the
        // scope.
        Held[scope] = new LaunchReservation(now, now + ttl, origin, requestedByPlayerId ?? "");
        // held is null when no reservation existed, giving Taken; replacing an expired one gives
        // TakenAfterExpiry and hands back the old reservation.
        return Task.FromResult(new LaunchReservationTake(held is null ? LaunchReservationOutcome.Taken : LaunchReservationOutcome.TakenAfterExpiry, held));
    }
    public Task<LaunchReservation?> ReleaseAsync(RoomScope scope, CancellationToken ct)
    {
        // Counted on every call, including calls that find nothing to remove; the removed
        // reservation or null is returned.
        Releases++;
        return Task.FromResult(Held.Remove(scope, out var held) ? held : null);
    }
}

/// <summary>Launch records by deployment id; failures keep their kind and detail.</summary>
public sealed class FakeDeployments : Fake<IDeploymentRecordStore>
{
    /// <summary>
    /// Keyed by deployment id; recording the same id again overwrites the earlier entry.
    /// </summary>
    public Dictionary<string, LaunchedDeployment> Launches { get; } = new();
    public Task RecordLaunchAsync(RoomScope scope, string id, string? room, string region, LaunchOrigin origin, DateTimeOffset at, CancellationToken ct) =>
        Record(new(scope.ProjectId, scope.Env, scope.FunctionSlug!, id, room, region, DeploymentState.Launched, origin, at, null, null));
    /// <summary>
    /// Pooled process launches add the platform-pooled marker, the machine id and the image
    /// reference to the fields a plain launch records.
    /// </summary>
    public Task RecordPooledProcessAsync(RoomScope scope, string id, string? room, string machineId, string region, DateTimeOffset at, CancellationToken ct, string? imageRef, LaunchOrigin origin) =>
        Record(new(scope.ProjectId, scope.Env, scope.FunctionSlug!, id, room, region, DeploymentState.Launched, origin, at, null, null, "platform-pooled", MachineId: machineId, ImageRef: imageRef));
    private Task Record(LaunchedDeployment d)
    {
        Launches[d.DeploymentId] = d;
        return Task.CompletedTask;
    }
    public Task<LaunchedDeployment?> GetAsync(string deploymentId, CancellationToken ct) => Task.FromResult(Launches.GetValueOrDefault(deploymentId));
    /// <summary>
    /// Marking looks the id up with the indexer, so an id never recorded throws
    /// KeyNotFoundException, which the proxy rethrows unwrapped.
    /// </summary>
    public Task MarkDeadAsync(string id, DateTimeOffset at, CancellationToken ct) => Record(Launches[id] with { State = DeploymentState.Dead, DeadAt = at });
    /// <summary>
    /// Changes nothing and always returns an empty list.
    /// </summary>
    public Task<IReadOnlyList<string>> MarkProcessesDeadOnMachineAsync(string machineId, IReadOnlyCollection<string> keep, DateTimeOffset at, CancellationToken ct) => Task.FromResult<IReadOnlyList<string>>([]);
    public Task MarkFailedAsync(string id, DateTimeOffset at, CancellationToken ct, OrchestratorFailureKind? kind, string? detail) =>
        Record(Launches[id] with { State = DeploymentState.Failed, DeadAt = at, FailureKind = kind, FailureDetail = detail });
}

public sealed class FakeCredentials : ILaunchCredentialIssuer
{
    /// <summary>
    /// The token joins deployment id and room name, for example tok:dep-1:room-1, so tests can
    /// check which launch received which credential.
    /// </summary>
    public LaunchEnvironmentCredential Issue(RoomScope scope, string deploymentId, string roomName) =>
        new("https://api.test", $"tok:{deploymentId}:{roomName}");
}

public sealed class FakeExecutorRuns(string? run) : IRoomExecutorRunLookup
{
    /// <summary>
    /// Every function resolves to the same run value given at construction.
    /// </summary>
    public Task<string?> ResolveAsync(string projectId, string env, string functionSlug, CancellationToken ct) => Task.FromResult(run);
}

/// <summary>Connected room hosts that answer each room-create ask through <see cref="Answer"/>.</summary>
public sealed class FakeRoomCreation : Fake<IRoomCreationGateway>
{
    public List<string> Connected { get; } = [];
    public HashSet<string> ProcessHosts { get; } = [];
    /// <summary>
    /// Decides each ask from the instance id and room name; by default every ask succeeds.
    /// </summary>
    public Func<string, string, RoomCreateRequestResult> Answer { get; set; } = (_, _) => RoomCreateRequestResult.Ok;
    public List<(string Instance, string Room, RoomLaunchCredential? Launch)> Asks { get; } = [];
    /// <summary>
    /// The same connected list is offered for any project, environment and function, in the list's
    /// order.
    /// </summary>
    public IReadOnlyList<string> ListRoomCreateCapableInstanceIds(string projectId, string env, string functionSlug) => Connected;
    public bool DeclaresProcessLaunch(string projectId, string env, string functionSlug, string instanceId) => ProcessHosts.Contains(instanceId);
    /// <summary>
    /// The overload without a launch credential forwards a null one, so asks through either
    /// overload are recorded in Asks alike.
    /// </summary>
    public Task<RoomCreateRequestResult> RequestRoomCreateAsync(string p, string e, string f, string instanceId, string roomName, JsonElement? attributes, TimeSpan wait, CancellationToken ct) =>
        RequestRoomCreateAsync(p, e, f, instanceId, roomName, attributes, null, wait, ct);
    public Task<RoomCreateRequestResult> RequestRoomCreateAsync(string p, string e, string f, string instanceId, string roomName, JsonElement? attributes, RoomLaunchCredential? launch, TimeSpan wait, CancellationToken ct)
    {
        Asks.Add((instanceId, roomName, launch));
        return Task.FromResult(Answer(instanceId, roomName));
    }
}

public sealed class FakeParticipants : Fake<IRoomParticipantStore>
{
    public List<RoomParticipant> Seats { get; } = [];
    public Task<RoomParticipant?> GetAsync(RoomScope scope, string roomName, string playerId, CancellationToken ct) =>
        Task.FromResult(Seats.FirstOrDefault(p => p.Scope == scope && p.RoomName == roomName && p.PlayerId == playerId));
    public Task<IReadOnlyList<string>> ListRoomNamesForPlayerAsync(RoomScope scope, string playerId, CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<string>>(Seats.Where(p => p.Scope == scope && p.PlayerId == playerId).Select(p => p.RoomName).ToList());
    public Task<IReadOnlyList<RoomParticipant>> ListForRoomAsync(RoomScope scope, string roomName, CancellationToken ct) =>
        Task.FromResult<IReadOnlyList<RoomParticipant>>(Seats.Where(p => p.Scope == scope && p.RoomName == roomName).ToList());
    public Task<bool> RemoveByOperatorAsync(RoomScope scope, string roomName, string playerId, DateTimeOffset at, CancellationToken ct) =>
        Task.FromResult(Seats.RemoveAll(p => p.Scope == scope && p.RoomName == roomName && p.PlayerId == playerId) > 0);
    public Task<bool> TryClaimConnectionAsync(RoomScope scope, string roomName, string playerId, string connectionId, CancellationToken ct)
    {
        // Only a seat with no connection yet can be claimed, so a second claim for the same player
        // in the same room fails.
        var seat = Seats.FirstOrDefault(p => p.Scope == scope && p.RoomName == roomName && p.PlayerId == playerId && p.ConnectionId is null);
        if (seat is not null) seat.ConnectionId = connectionId;
        return Task.FromResult(seat is not null);
    }
}

/// <summary>The room lifecycle's close verb: it marks the room closing.</summary>
public sealed class FakeMatchmaking(FakeRooms rooms) : Fake<IMatchmakingService>
{
    public Task CloseRoomAsync(RoomScope scope, string roomName, CancellationToken ct)
    {
        // First throws if the room is missing; unlike FakeRooms.MarkClosingAsync this sets Closing
        // but leaves ClosedAt as it was.
        rooms.Rooms.First(r => r.Scope == scope && r.RoomName == roomName).Closing = true;
        return Task.CompletedTask;
    }
}

public sealed class FakeOperatorGateway : IRoomOperatorGateway
{
    public RoomServerAck Ack { get; set; } = RoomServerAck.Confirmed;
    /// <summary>
    /// Each call is logged as a readable phrase, such as close room-1 on m1, in call order, and
    /// every call answers with Ack.
    /// </summary>
    public List<string> Calls { get; } = [];
    public Task<RoomServerAck> RemoveParticipantAsync(RoomScope scope, string instanceId, string roomName, string playerId, TimeSpan wait, CancellationToken ct) =>
        Answer($"remove {playerId} from {roomName} on {instanceId}");
    public Task<RoomServerAck> CloseRoomAsync(RoomScope scope, string instanceId, string roomName, TimeSpan wait, CancellationToken ct) =>
        Answer($"close {roomName} on {instanceId}");
    private Task<RoomServerAck> Answer(string call)
    {
        Calls.Add(call);
        return Task.FromResult(Ack);
    }
}

public sealed class FakeAudit : Fake<IAuditEventStore>
{
    public List<AuditEvent> Events { get; } = [];
    public Task AddAsync(AuditEvent auditEvent, CancellationToken ct)
    {
        Events.Add(auditEvent);
        return Task.CompletedTask;
    }
}

public sealed class FakeProjects(string orgId) : Fake<IProjectReader>
{
    /// <summary>
    /// Every project resolves to the one organization given at construction.
    /// </summary>
    public string FindOrgId(string projectId) => orgId;
}
