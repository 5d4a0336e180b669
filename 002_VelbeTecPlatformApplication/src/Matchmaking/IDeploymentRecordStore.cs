namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// What the orchestrator knows about launches it has made, beyond the resolver-facing
/// <see cref="IRoomDirectoryStore" />. Records completions so an occupied slot can be recognised:
/// a launch whose process registered, or one the timeout declared dead.
/// </summary>
public interface IDeploymentRecordStore
{
    // `expectedRoomName` is set for a per-room launch (matchCreate / BT instantiate) and null
    // for a matchmaking-solo launch and for a long-lived room-per-process pooled process.
    // A long-lived pooled process has no matchCreate at boot, so its record is not expected to register.
    Task RecordLaunchAsync(
        RoomScope scope,
        string deploymentId,
        string? expectedRoomName,
        string region,
        LaunchOrigin origin,
        DateTimeOffset launchedAt,
        CancellationToken ct);

    /// <summary>
    /// Returns a nullable launch, unlike the Mark* members, which throw InvalidOperationException
    /// on an unknown id. A caller that goes on to mark the launch should check for null first.
    /// </summary>
    Task<LaunchedDeployment?> GetAsync(string deploymentId, CancellationToken ct);

    /// <summary>
    /// The most recently launched deployment for the scope that has not been declared dead.
    /// <para>
    /// Backs the boot announce's <c>ExecutorRun</c>: an SDK-spawned game process announces itself by
    /// project+env alone, which is a resolver match but bears no identity.
    /// In pooled mode there is exactly one pooled process per scope,
    /// and it owns the whole env for its life, so "the live launch for this env" is that process's
    /// launch. Registered is deliberately not required: the process announces before it writes its
    /// own endpoint, and it is the deployment record that runs the flip. A dead launch is excluded,
    /// so a replacement process attaches to its own identity rather than a dead one.
    /// </para>
    /// </summary>
    Task<LaunchedDeployment?> GetActiveForScopeAsync(RoomScope scope, CancellationToken ct);

    /// <summary>
    /// The live launch expected to register <paramref name="roomName" /> in the scope — the
    /// identity a room-process self-report names when the room name is issued in-process.
    /// Dead and already-registered launches are excluded, so a replacement process for the same
    /// room attaches to its own launch rather than a superseded one.
    /// </summary>
    Task<LaunchedDeployment?> GetByExpectedRoomAsync(RoomScope scope, string roomName, CancellationToken ct);

    /// <summary>
    /// Launches that have registered and are not dead, across all scopes — the orchestrator's
    /// own working set for the liveness sweep. Intentionally not per-tenant: the sweep probes
    /// each deployment's recorded env and region with the session's admin credentials.
    /// </summary>
    Task<IReadOnlyList<LaunchedDeployment>> ListRegisteredAsync(CancellationToken ct);

    /// <summary>Stamps the registration time. Throws InvalidOperationException on an unknown id.</summary>
    Task MarkRegisteredAsync(string deploymentId, DateTimeOffset at, CancellationToken ct);

    /// <summary>
    /// Stamps the failed marker with an optional classified cause. Throws InvalidOperationException on an unknown id.
    /// </summary>
    Task MarkFailedAsync(
        string deploymentId,
        DateTimeOffset at,
        CancellationToken ct,
        OrchestratorFailureKind? failureKind = null,
        string? failureDetail = null);

    /// <summary>Stamps the dead marker. Throws InvalidOperationException on an unknown id.</summary>
    Task MarkDeadAsync(string deploymentId, DateTimeOffset at, CancellationToken ct);

    /// <summary>
    /// Whether a launch should still be treated as live within <paramref name="launchLivenessWindow" />,
    /// read on demand, so a claim survives while it is plausible and is not for one that is long gone.
    /// Dead launches return false.
    /// </summary>
    Task<bool> IsLiveAsync(
        string deploymentId,
        DateTimeOffset now,
        TimeSpan launchLivenessWindow,
        CancellationToken ct);

    /// <summary>
    /// Stamps the dead marker on every non-dead launch past the liveness window, and returns how
    /// many it flipped. The long-lived universe's room lifecycle drives it as a cheap query in the
    /// lifecycle loop — nothing polls a provider and no background sweep runs, so a launch that
    /// nobody checks again stays non-dead, but without a poll no alive answer from anywhere can
    /// keep a launch in that state either.
    /// </summary>
    Task<int> MarkDeadWhereLivenessLapsedAsync(
        DateTimeOffset now,
        TimeSpan launchLivenessWindow,
        CancellationToken ct);

    /// <summary>
    /// Records the machine-boot event for a shared machine — a record whose presence marks the machine
    /// live and lets the next launch reuse it instead of booting another. The two shared-machine event
    /// kinds, machine and process, are distinguished by whether a deployment id is present; this is the
    /// machine kind. <paramref name="region" /> is where the machine runs, the same field a
    /// matchmaking launch records — a pool's own region, not the sender's —
    /// so a pooled layout updates pool and launch state from one report without swapping a guessed
    /// region back afterwards. The default throws until a store is wired,
    /// the same shape as <see cref="ListRoomProcessesLaunchedBeforeAsync" />.
    /// </summary>
    public Task RecordPooledMachineAsync(
        RoomScope scope,
        string machineId,
        string region,
        DateTimeOffset bootedAt,
        CancellationToken ct)
        => throw new NotSupportedException(
            "This deployment record store does not record pooled machines.");

    /// <summary>
    /// Records the machine-boot event for one game process of a shared machine. The two event kinds are
    /// distinguished by whether a deployment id is present; this is the process kind.
    /// It carries <paramref name="machineId" /> and <paramref name="deploymentId" />, never the two conflated.
    /// The deployment id is minted by the game process's first SDK call and sent in its first boot report.
    /// <paramref name="imageRef" /> records the immutable release image that process booted — the only
    /// place the running process's version is knowable, since a pooled process does not boot through
    /// the image hook. Optional: the default throws, the same shape as <see cref="RecordPooledMachineAsync" />.
    /// </summary>
    public Task RecordPooledProcessAsync(
        RoomScope scope,
        string deploymentId,
        string? expectedRoomName,
        string machineId,
        string region,
        DateTimeOffset launchedAt,
        CancellationToken ct,
        string? imageRef = null,
        LaunchOrigin origin = LaunchOrigin.Player)
        => throw new NotSupportedException(
            "This deployment record store does not record pooled processes.");

    /// <summary>
    /// The register flip, made only against a launch this host still believes alive: the row's state
    /// is checked and written in one statement, so a transition that won the race leaves this one
    /// sitting as it was instead of being walked back, and unknown or already-registered ids remain
    /// no-op. This is the acting path's form. The event paths keep <see cref="MarkRegisteredAsync" />
    /// and the acceptance they already make before reaching it.
    /// The default throws until a store is wired; an ensurer that gets false means it lost to another
    /// per-environment actor and must still report the room the winner attached: the room directory is
    /// standing state, and the flip is process entry.
    /// </summary>
    public Task<bool> MarkRegisteredIfLaunchedAsync(string deploymentId, DateTimeOffset at, CancellationToken ct)
        => throw new NotSupportedException(
            "This deployment record store does not register a launch conditionally.");

    /// <summary>
    /// The dead-marker flip, conditional like <see cref="MarkRegisteredIfLaunchedAsync" />: a dead
    /// verdict lands only on a launch this host believes alive, in the one write that re-checks the
    /// row — so an ensurer that lost the race to a registration cannot strand the launch that went on
    /// to attach a live room behind it. False tells the loser the verdict did not apply. The shared
    /// machine's boot path keeps <see cref="MarkDeadAsync" />: it is idempotent and sits in no racing
    /// call pair.
    /// </summary>
    public Task<bool> MarkFailedIfLaunchedAsync(
        string deploymentId,
        DateTimeOffset at,
        OrchestratorFailureKind failureKind,
        string? failureDetail,
        CancellationToken ct)
        => throw new NotSupportedException(
            "This deployment record store does not fail a launch conditionally.");

    /// <summary>
    /// Room-process launches recorded before <paramref name="launchedBefore" />.
    /// The default throws until a store is wired.
    /// </summary>
    public Task<IReadOnlyList<LaunchedDeployment>> ListRoomProcessesLaunchedBeforeAsync(
        DateTimeOffset launchedBefore,
        CancellationToken ct)
        => throw new NotSupportedException(
            "This deployment record store does not list processes started for a room.");

    /// <summary>
    /// Every launch dispatched for the scope — process, machine and module launches — registered or
    /// not, the process side of a pooled layout with its endpoint in reach. Backs the shared-machine
    /// enumeration: hydrating a pool's live machines needs every placement the scope has seen, and a
    /// room name cannot be filtered on, since a live machine has no room yet and an in-process game
    /// instantiate knows the player's room name none of its process's machines hosts.
    /// The default throws until a store is wired, the same shape as
    /// <see cref="ListRoomProcessesLaunchedBeforeAsync" />.
    /// </summary>
    public Task<IReadOnlyList<LaunchedDeployment>> ListForScopeAsync(RoomScope scope, CancellationToken ct)
        => throw new NotSupportedException(
            "This deployment record store does not list launches by scope.");

    /// <summary>
    /// Flips every non-dead process row on a vanished machine whose room is no longer routable,
    /// stamping <paramref name="at" /> as the dead marker, and returns the flipped id set so the
    /// caller can retire the step rooms those processes hosted.
    /// <para>
    /// The machine death report is the sole signal: the coordinator ends its machine's processes in
    /// memory on a report, whatever their routable status, before the dead announce it forwards — and
    /// every replacement process is recorded before its boot report leaves, so no hosted room is in
    /// the state where nothing calls it dead. <paramref name="keep" />
    /// — the machine's routable processes, which get no death report of their own — are never flipped:
    /// the machine's DeadAt is what outletDead reads, and flipping a kept process widens that marker to
    /// a process that still serves its room. Per-machine in shape though the machine is regional: its
    /// process ids are mutually unique, so the filter holds. The event path — the cloud boot
    /// agent's vanished-machine report reaching the platform — is its only caller.
    /// The default throws until a store is wired.
    /// </para>
    /// </summary>
    public Task<IReadOnlyList<string>> MarkProcessesDeadOnMachineAsync(
        string machineId,
        IReadOnlyCollection<string> keep,
        DateTimeOffset at,
        CancellationToken ct)
        => throw new NotSupportedException(
            "This deployment record store does not end a machine's processes.");
}
