using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using VelbeTec.Platform.Application.Matchmaking;
using VelbeTec.Platform.Domain.Provisioning;

namespace VelbeTec.Platform.Application.Provisioning;

/// Drives each machine's launcher to the shape of the pool.
///
/// A machine is a host of processes, not of rooms: the launcher keeps what each process runs
/// and how many. A "long-lived" process runs the pool's whole command from boot, so any
/// long-lived process that has drifted off the pool's build, or whose launch has ended, is
/// replaced. A "per-room" process is one room's launch handed over to a machine's launcher;
/// one on a stale build is stopped and its room closed, so a fresh room takes its place on
/// the pool's build.
public sealed class PoolProcessRollout
{
    /// Pause between attempts to start a process on a machine whose launcher refused the
    /// last one, so one refusal is not repeated on every sweep.
    public static readonly TimeSpan StartRetryDelay = TimeSpan.FromMinutes(1);

    private IPoolMachineStore           machines;
    private ILauncherGateway            launchers;
    private PoolMachineRoomCloser       roomCloser;
    private IDeploymentRecordStore      deployments;
    private ILaunchCredentialIssuer     credentials;
    private ImageVersionGate?           images;
    private readonly ILogger       _logger;
    private readonly Func<string>  _newDeploymentId;
    private readonly string?       _launcherImageRef;

    /// When this pool last asked a machine to start its process and the launcher refused, so
    /// the next attempt waits.
    /// Held only: a restart forgets it and the first sweep begins with one attempt.
    private readonly ConcurrentDictionary<string, DateTime> _startRefusedAt = new(StringComparer.Ordinal);

    /// The pull failure a machine last reported, so moving from healthy to failing — and
    /// back — is logged once each way rather than on every sweep it persists.
    private readonly ConcurrentDictionary<string, string> _pullErrorLogged = new(StringComparer.Ordinal);

    /// The rooms-per-machine a machine last showed the orchestrator, so settings that the
    /// launcher has not applied are logged once each way rather than on every sweep.
    private readonly ConcurrentDictionary<string, string> _settingsLagLogged = new(StringComparer.Ordinal);

    /// Machines whose launcher image is being exchanged for the cluster's, keyed by machine
    /// id, kept here until the launcher reports the image in force.
    private readonly ConcurrentDictionary<string, LauncherHandOver> _handOvers = new(StringComparer.Ordinal);

    /// Pools whose hand-over failed, with the launcher image that failed. The cluster's
    /// launcher is not offered again into such a pool, so one bad image costs a pool its
    /// hand-over log line once, not one a sweep.
    private readonly ConcurrentDictionary<string, string> _launcherHeldBack = new(StringComparer.Ordinal);

    /// What was last logged about each machine's launcher's image, so the same notice is
    /// said once rather than on every sweep it persists.
    private readonly ConcurrentDictionary<string, string> _launcherNoticeLogged = new(StringComparer.Ordinal);

    public PoolProcessRollout(
        IPoolMachineStore                    machines,
        ILauncherGateway                     launchers,
        PoolMachineRoomCloser                roomCloser,
        IDeploymentRecordStore               deployments,
        ILaunchCredentialIssuer              credentials,
        ImageVersionGate?                    images        = null,
        ILogger<PoolProcessRollout>?         logger        = null,
        Func<string>?                        newDeploymentId = null,
        string?                              launcherImageRef = null)
    {
        this.machines       = machines;
        this.launchers      = launchers;
        this.roomCloser     = roomCloser;
        this.deployments    = deployments;
        this.credentials    = credentials;
        this.images         = images;
        _logger          = logger          ?? NullLogger<PoolProcessRollout>.Instance;
        // The default id is "dpp_" followed by 32 hex digits of a new Guid.
        _newDeploymentId = newDeploymentId ?? (() => "dpp_" + Guid.NewGuid().ToString("N"));
        // A blank launcher image counts as none, so no machine is ever offered one.
        _launcherImageRef = string.IsNullOrWhiteSpace(launcherImageRef) ? null : launcherImageRef.Trim();
    }

    /// Reconciles every machine the pool has in rotation with the pool's build. Per-machine:
    /// one machine that cannot be synchronised keeps what it has, and the failure is logged.
    public async Task SweepAsync(
        MachinePool            pool,
        IReadOnlyList<PoolMachine> all,
        DateTime                   now,
        CancellationToken          ct)
    {
        // A pool with no executor has no processes to reconcile.
        if(string.IsNullOrWhiteSpace(pool.ExecutorSlug)) return;

        var scope = new RoomScope(pool.ProjectId, pool.Env, pool.ExecutorSlug);

        // Machines are visited in a fixed order, so the order they arrive in does not decide
        // which of them the launcher is offered to: one in hand at a time.
        ForgetHandOversThatLeftRotation(pool, all);
        // Set once any machine in this sweep has a launcher exchange in flight or pulling. From
        // then on, every later machine in the order is sent no offer. This keeps the hand-over to
        // one machine at a time.
        var launcherBusy = false;

        // Only machines in rotation are synced. Machines in other states are visited only to end
        // their hand-overs.
        foreach (var m in all.Where(m => m.State == "in_rotation").OrderBy(m => m.Id, StringComparer.Ordinal))
        {
            // Captured before the call: the hand-over's outcome is judged against the image
            // it was started with.
            var handOver = _handOvers.TryGetValue(m.Id, out var active) ? active : null;

            // A machine the gateway cannot sync is left alone; one that is mid hand-over
            // still keeps the rest of the pool from being offered the launcher.
            if(!launchers.Syncs(scope, m.Id))
            {
                launcherBusy |= handOver is not null;
                continue;
            }

            // The cluster's launcher is offered only under four conditions: this machine has no
            // hand-over of its own, no earlier machine parked the pool this sweep, a launcher
            // image was configured, and the pool has no held-back entry.
            var offer = handOver is null
                     && !launcherBusy
                     && _launcherImageRef is not null
                     && !_launcherHeldBack.ContainsKey(pool.Id)
                         ? _launcherImageRef
                         : null;

            try
            {
                // A machine whose launcher does not pin images by digest is sent the
                // version alone.
                var wantedDigest = launchers.PinsImages(scope, m.Id) ? pool.ImageDigest : string.Empty;
                var wantedImage  = ImageRefs.For(images, pool.ProjectId, pool.ExecutorSlug,
                                                 pool.ImageVersion, wantedDigest);
                // The image, the room count and, when offered, the cluster's launcher image
                // are sent to the machine in one sync.
                var report = await launchers.SyncAsync(scope, m.Id, wantedImage,
                                                         pool.RoomsPerMachine, offer, ct);
                launcherBusy |= ObserveLauncher(pool, m, offer, handOver, report, now);

                // A launcher that did not answer changed nothing here either — its
                // processes are exactly what the record says, until it says otherwise.
                if(report is not null)
                    await SyncMachineAsync(pool, scope, m, report, wantedDigest, now, ct);
            }
            catch(Exception ex) when(ex is not OperationCanceledException)
            {
                // A throw after an offer was sent may have started an exchange this sweep cannot
                // see. So the rest of the pool is parked, the same as for a known hand-over.
                launcherBusy |= handOver is not null || offer is not null;
                _logger.LogWarning(ex, "machine's processes not synchronised this sweep: pool={PoolId} machine={MachineId}",
                    pool.Id, m.Id);
            }
        }
    }

    /// One hand-over's progress on one machine. A hand-over is done when the launcher
    /// reports the cluster's image; when it comes back on any other image without still
    /// replacing, the hand-over has failed and the pool's machines are not offered the
    /// image again.
    ///
    /// Returns whether the machine still has an exchange in flight, which is what parks the
    /// rest of this pool's machines until it is done.
    private bool ObserveLauncher(
        MachinePool                      pool,
        PoolMachine                      m,
        string?                          offer,
        LauncherHandOver?                handOver,
        LauncherSyncReport?              report,
        DateTime                         now)
    {
        var launcher = report?.Launcher;

        if(handOver is not null)
        {
            // An unanswered sweep keeps the hand-over open and the pool parked.
            if(report is null) return true;                 // no answer this sweep — ask again on the next

            // The hand-over is judged against the image captured when it started, not the launcher
            // image configured now.
            if(launcher?.ImageRef == handOver.LauncherImageRef)
            {
                _handOvers.TryRemove(m.Id, out _);
                _logger.LogInformation(
                    "machine's launcher replaced in place: pool={PoolId} machine={MachineId} from={From} to={To} after={Seconds}s",
                    pool.Id, m.Id, handOver.From, handOver.LauncherImageRef, (int)(now - handOver.StartedAt).TotalSeconds);
                return false;
            }

            // Still on its way: the machine says so on every sweep, so this watches that
            // instead of timing the exchange out.
            if(launcher?.State == "replacing") return true;

            // Any answer other than the hand-over's image or "replacing" ends the hand-over as
            // failed. That includes no launcher block at all.
            _handOvers.TryRemove(m.Id, out _);
            HoldBackLauncher(pool, m, handOver.LauncherImageRef,
                $"the machine came back on {launcher?.ImageRef ?? "an unknown launcher"}"
              + (launcher?.Error is { } why ? $" ({why})" : string.Empty));
            return false;
        }

        // Nothing offered, or no answer: nothing to observe, and nothing is logged.
        if(offer is null || report is null) return false;

        // A launcher that predates the question keeps the launcher it booted with.
        // Said once, not on every sweep - see `LogLauncherNoticeOnce`.
        if(launcher is null)
        {
            LogLauncherNoticeOnce(m, "predates", () => _logger.LogWarning(
                "machine's launcher predates in-place launcher replacement and keeps the launcher it booted with: pool={PoolId} machine={MachineId}",
                pool.Id, m.Id));
            return false;
        }

        switch(launcher.State)
        {
            case "current":
                // One this pool already runs — nothing to ask of it.
                _launcherNoticeLogged.TryRemove(m.Id, out _);
                return false;

            case "replacing":
                // The start time is kept so completion can log how many seconds the exchange took.
                _handOvers[m.Id] = new LauncherHandOver(pool.Id, offer, launcher.ImageRef, now);
                _logger.LogInformation(
                    "machine's launcher is handing over to the cluster's launcher: pool={PoolId} machine={MachineId} from={From} to={To}",
                    pool.Id, m.Id, launcher.ImageRef, offer);
                return true;

            case "pulling":
                // The new launcher image is still being pulled: the pool's machines are
                // parked until it is done.
                return true;

            // Returns true, so the rest of the pool waits this sweep. The pool is not held back,
            // though, and the offer is repeated on later sweeps. The error text is part of the
            // key, so a changed error logs again.
            case "failed":
                // Tried and failed — the cause is named.
                // Said once, not on every sweep.
                LogLauncherNoticeOnce(m, $"failed:{launcher.Error}", () => _logger.LogWarning(
                    "machine's launcher cannot take the cluster's launcher yet and keeps its own: pool={PoolId} machine={MachineId} launcher={Launcher} error={Error}",
                    pool.Id, m.Id, offer, launcher.Error));
                return true;

            // An unrecognised state neither parks the pool nor counts as a hand-over. It is logged
            // once per distinct state.
            default:
                LogLauncherNoticeOnce(m, launcher.State, () => _logger.LogWarning(
                    "machine's launcher does not replace itself ({State}): pool={PoolId} machine={MachineId}",
                    launcher.State, pool.Id, m.Id));
                return false;
        }
    }

    /// A machine that has left rotation while its exchange was in flight is asked about no
    /// longer, so its hand-over is forgotten here and counted as failed for the pool.
    private void ForgetHandOversThatLeftRotation(MachinePool pool, IReadOnlyList<PoolMachine> all)
    {
        // Runs before the loop, so a pool held back here is not offered the launcher in this same
        // sweep.
        foreach(var m in all.Where(m => m.State != "in_rotation"))
        {
            if(!_handOvers.TryRemove(m.Id, out var active)) continue;

            HoldBackLauncher(pool, m, active.LauncherImageRef,
                $"the machine left rotation ({m.State}, {m.LastError ?? "no error recorded"})");
        }
    }

    /// A hand-over that did not complete ends the offers of the launcher to the pool.
    /// See `_launcherHeldBack`.
    private void HoldBackLauncher(MachinePool pool, PoolMachine m, string launcherRef, string why)
    {
        // The offer check tests only whether the pool has an entry. The entry lives in memory, so
        // a restart clears it.
        _launcherHeldBack[pool.Id] = launcherRef;
        _logger.LogError(
            "launcher hand-over failed, the pool's machines are not offered this launcher again until the cluster names another: pool={PoolId} machine={MachineId} launcher={Launcher} cause={Cause}",
            pool.Id, m.Id, launcherRef, why);
    }

    /// Logs a notice about a machine's launcher once per machine per key — the key being
    /// what it said, so a notice that recurs a sweep later with nothing changed stays
    /// silent, but one that clears rearms it.
    private void LogLauncherNoticeOnce(PoolMachine m, string key, Action log)
    {
        // One slot per machine is shared by every notice kind. Two notices that alternate each log
        // again, and a "current" report clears the slot.
        if(_launcherNoticeLogged.TryGetValue(m.Id, out var logged) && logged == key) return;

        _launcherNoticeLogged[m.Id] = key;
        log();
    }

    private async Task SyncMachineAsync(
        MachinePool                          pool,
        RoomScope                            scope,
        PoolMachine                          m,
        LauncherSyncReport                   report,
        string                               wantedDigest,
        DateTime                             now,
        CancellationToken                    ct)
    {
        LogSettingsLag(pool, m, report.RoomsPerMachine);

        // A machine holds the pool's version once its launcher reports it in force;
        // until then it keeps what it was recorded with.
        var held = m.ImageVersion;
        var heldDigest = m.ImageDigest;

        if(report.HoldsWanted)
        {
            // The digest stored with it too: a rebuild of the same version must show on
            // the machine, or the next sweep reports forever that it is behind on a build
            // it already runs.
            if(!string.Equals(held, pool.ImageVersion, StringComparison.Ordinal) ||
               !string.Equals(heldDigest, wantedDigest, StringComparison.Ordinal))
            {
                // Stored before `held` moves, so the log's `from` still shows the previous
                // version.
                await machines.SetImageVersionAsync(m.Id, pool.ImageVersion, wantedDigest, now, ct);
                // Distinguishes a version move from a rebuild of the same one.
                _logger.LogInformation(
                    "machine holds the pool's version: pool={PoolId} machine={MachineId} from={From} to={To} build={Digest}",
                    pool.Id, m.Id, held, pool.ImageVersion, wantedDigest.Length == 0 ? "unpinned" : wantedDigest);
                // Later steps, including the stale-process checks, now compare against the pool's
                // build.
                held = pool.ImageVersion;
                heldDigest = wantedDigest;
            }
        }

        // Runs before the processes are handled, so the pull error is recorded even when a later
        // step throws.
        await RecordPullErrorAsync(pool, m, report.PullError, now, ct);

        // Built from what the machine holds, not from the pool's version. Until the launcher
        // reports the wanted image in force, replacements start on the build the machine already
        // has.
        var heldRef   = ImageRefs.For(images, pool.ProjectId, pool.ExecutorSlug, held, heldDigest);
        var processes = report.Processes
            .Select(p => new MachineProcess
            {
                DeploymentId = p.DeploymentId,
                RoomName     = p.RoomName,
                ImageRef     = p.ImageRef,
                // Built over the image-ref pieces, so a tag's own '@' cannot split a build in two.
                ImageVersion = ImageRefs.TagOf(p.ImageRef),
                ImageDigest  = ImageRefs.DigestOf(p.ImageRef),
            })
            .ToList();
        await machines.SetProcessesAsync(m.Id, processes, now, ct);

        // Only processes that name a room are stopped here. A process without a room on a per-room
        // machine is recorded but otherwise left alone.
        if(report.HostingMode == "process-per-room")
        {
            // A per-room launcher runs the image it booted with until its room ends, so a
            // version move leaves older builds alive beside the pool's: each is stopped
            // and its room closed.
            foreach(var stale in processes.Where(p => p.RoomName is not null
                        && !ImageRefs.SameBuild(p.ImageRef, heldRef)))
                await StopRoomProcessAsync(pool, scope, m, stale, heldRef, now, ct);

            // Nothing further happens here for per-room machines.
            return;
        }

        // A long-lived launcher runs its whole command from boot, so its processes are
        // swept as machine state. Departed launches are ended BEFORE any replacement is
        // started, so a dead process's record never looks alive beside a new one.
        var longLived = processes.Where(p => p.RoomName is null).ToList();
        // The ids still reported are passed in, and the store returns the launches on this machine
        // that are missing from them. SpecifyKind relabels `now` as UTC without converting it, so
        // `now` must already be UTC.
        var departed  = await deployments.MarkProcessesDeadOnMachineAsync(
            m.Id, longLived.Select(p => p.DeploymentId).ToList(), at: new DateTimeOffset(DateTime.SpecifyKind(now, DateTimeKind.Utc)), ct);
        if(departed.Count > 0)
            _logger.LogInformation(
                "process no longer reported by the machine's launcher, its launch ended: pool={PoolId} machine={MachineId} processes={Processes}",
                pool.Id, m.Id, string.Join(",", departed));

        // With no long-lived process, the machine gets a fresh one, unless it is still pulling the
        // pinned build of the version it holds.
        if(longLived.Count == 0)
        {
            // An empty report while the pinned build is still being pulled is not an
            // ended process: nothing is started until the pull completes.
            if(PullsThePinnedBuildOfItsVersion(pool, held, heldDigest, wantedDigest)) return;

            // Nothing to restart, nothing in the way: the machine gets its process.
            await StartAsync(pool, scope, m, heldRef, replaced: null, now, ct);
            return;
        }

        // The first process not on the build the machine should run is replaced; failing
        // that, the first one whose launch has ended.
        var replaced = longLived.FirstOrDefault(p => !ImageRefs.SameBuild(p.ImageRef, heldRef))
                    ?? await FirstOnAnEndedLaunchAsync(longLived, ct);
        // At most one long-lived process is replaced per machine per sweep. Further stale ones
        // wait for later sweeps.
        if(replaced is not null)
            await StartAsync(pool, scope, m, heldRef, replaced, now, ct);
    }

    /// Whether the pool pins a digest and the machine holds the pool's version but not yet
    /// that pinned build of it — the pull it needs has not finished.
    private static bool PullsThePinnedBuildOfItsVersion(
        MachinePool pool, string held, string heldDigest, string wantedDigest)
        => wantedDigest.Length > 0
        && string.Equals(held, pool.ImageVersion, StringComparison.Ordinal)
        && !string.Equals(heldDigest, wantedDigest, StringComparison.Ordinal);

    /// The first of the running processes whose launch has ended (failed or dead), or null when
    /// none is.
    private async Task<MachineProcess?> FirstOnAnEndedLaunchAsync(
        IReadOnlyList<MachineProcess> running, CancellationToken ct)
    {
        foreach(var process in running)
        {
            var launch = await deployments.GetAsync(process.DeploymentId, ct);
            // Launches are read one at a time, in report order. A missing launch record counts as
            // not ended.
            if(launch is { State: DeploymentState.Failed or DeploymentState.Dead })
                return process;
        }

        return null;
    }

    /// Starts one process under the pool's build. When it replaces one, the rooms the old
    /// process was running are closed on the server and its launch marked dead once the new
    /// process has been started.
    private async Task StartAsync(
        MachinePool     pool,
        RoomScope       scope,
        PoolMachine     m,
        string          imageRef,
        MachineProcess? replaced,
        DateTime        now,
        CancellationToken ct)
    {
        // Applies to fresh starts and to replacements alike. For example, with a refusal at
        // 10:00:00, a sweep at 10:00:40 skips the start. A sweep at 10:01:00 tries again, because
        // one minute is not less than the delay.
        if(_startRefusedAt.TryGetValue(m.Id, out var refusedAt) && now - refusedAt < StartRetryDelay)
            return;

        var at           = new DateTimeOffset(DateTime.SpecifyKind(now, DateTimeKind.Utc));
        var deploymentId = _newDeploymentId();

        // A fresh identity for the new process, recorded before the launcher is asked to run it.
        var credential = credentials.Issue(scope, deploymentId, null);
        // Recorded before the launcher is asked, so a refusal can be marked failed against a
        // record that already exists.
        await deployments.RecordPooledProcessAsync(
            scope, deploymentId, expectedRoomName: null, m.Id, pool.Region, launchedAt: at, ct, imageRef,
            origin: LaunchOrigin.Player);

        if(!await launchers.RunProcessAsync(scope, m.Id, new LauncherProcessStart(deploymentId, credential.DeploymentToken, imageRef), ct))
        {
            // The launcher is down, refusing, or out of capacity. Not asked again for a
            // while: the sweep is what retries.
            _startRefusedAt[m.Id] = now;
            await deployments.MarkFailedAsync(deploymentId, at, ct, failureDetail: "run_process refused");
            _logger.LogWarning(
                "machine's launcher refused to start the process: pool={PoolId} machine={MachineId} image={Image}; retried in {Delay}",
                pool.Id, m.Id, imageRef, StartRetryDelay);
            return;
        }

        // A successful start lifts the retry pause for this machine at once.
        _startRefusedAt.TryRemove(m.Id, out _);

        if(replaced is null)
        {
            _logger.LogInformation(
                "process started on the machine: pool={PoolId} machine={MachineId} process={DeploymentId} image={Image}",
                pool.Id, m.Id, deploymentId, imageRef);
            return;
        }

        // Rooms are closed and the old launch marked dead only after the new process started. A
        // refused start therefore leaves the old process and its rooms untouched.
        var closed = await roomCloser.CloseForInstanceAsync(pool.ProjectId, pool.Env,
                                                            replaced.DeploymentId, now, ct);
        await deployments.MarkDeadAsync(replaced.DeploymentId, at, ct);

        _logger.LogInformation(
            "process replaced (version change or ended launch): pool={PoolId} machine={MachineId} from={Old} ({OldImage}) to={New} ({NewImage}) rooms_closed={Rooms}",
            pool.Id, m.Id, replaced.DeploymentId, replaced.ImageRef, deploymentId, imageRef,
            string.Join(",", closed));
    }

    /// Stops one stale per-room process and closes the room it was running, so the room
    /// goes back through the pool: a fresh room takes its place on the pool's build.
    private async Task StopRoomProcessAsync(
        MachinePool        pool,
        RoomScope          scope,
        PoolMachine        m,
        MachineProcess     stale,
        string             heldRef,
        DateTime           now,
        CancellationToken  ct)
    {
        // Order: stop the process, then close its room, then mark the launch dead. RoomName is
        // non-null because the caller filters on it.
        await launchers.StopRoomProcessAsync(scope, m.Id, stale.RoomName!, "image_rollout", ct);
        await roomCloser.CloseRoomAsync(scope, stale.RoomName!, now, ct);

        // A per-room process may report no launch id. There is then no record to mark.
        if(!string.IsNullOrEmpty(stale.DeploymentId))
            await deployments.MarkDeadAsync(stale.DeploymentId, new DateTimeOffset(DateTime.SpecifyKind(now, DateTimeKind.Utc)), ct);

        _logger.LogInformation(
            "room process stopped for a version change: pool={PoolId} machine={MachineId} room={Room} process={DeploymentId} from={OldImage} to={NewImage}",
            pool.Id, m.Id, stale.RoomName, stale.DeploymentId, stale.ImageRef, heldRef);
    }

    /// Records one sweep's read of the machine's `rooms_per_machine`, logged only on the way
    /// in and out of disagreement with what the pool asked for.
    private void LogSettingsLag(MachinePool pool, PoolMachine m, int? inForce)
    {
        string message;

        // A null read never equals the pool's count, so a launcher that reports no setting always
        // counts as lagging.
        if(inForce == pool.RoomsPerMachine)
        {
            _settingsLagLogged.TryRemove(m.Id, out _);
            return;
        }

        // The key pairs wanted with in force, for example "4:3" or "4:unknown". A change on either
        // side logs again.
        message = $"{pool.RoomsPerMachine}:{inForce?.ToString() ?? "unknown"}";
        if(_settingsLagLogged.TryGetValue(m.Id, out var logged) && logged == message) return;

        _settingsLagLogged[m.Id] = message;
        if(inForce is null)
            _logger.LogWarning(
                "machine's launcher predates machine_settings and keeps the rooms_per_machine it booted with; placement counts the pool's {Rooms}: pool={PoolId} machine={MachineId}",
                pool.RoomsPerMachine, pool.Id, m.Id);
        else
            _logger.LogWarning(
                "machine's launcher enforces rooms_per_machine={InForce} while the pool says {Rooms}: pool={PoolId} machine={MachineId}",
                inForce, pool.RoomsPerMachine, pool.Id, m.Id);
    }

    /// Records the failure a machine's launcher hit pulling the pool's version, so the pool
    /// stats say why its fleet is behind. Logged on the way in and out only — a failure
    /// that recurs every sweep until the image is fixed would otherwise drown the signal.
    private async Task RecordPullErrorAsync(
        MachinePool        pool,
        PoolMachine        m,
        string?            pullError,
        DateTime           now,
        CancellationToken  ct)
    {
        // Only the sentence this class writes is cleared. Any other LastError is left in place.
        if(pullError is null)
        {
            _pullErrorLogged.TryRemove(m.Id, out _);
            // Our own record goes when the pull recovers — leaving the old sentence up
            // would say it forever.
            if(m.LastError == "image_pull_failed")
                await machines.SetLastErrorAsync(m.Id, null, now, ct);
            return;
        }

        // The sentence goes on the machine's record whenever it holds no other error, so
        // it is written again if something cleared it since.
        if(m.LastError is null)
            await machines.SetLastErrorAsync(m.Id, "image_pull_failed", now, ct);

        // Keyed on the error text, so a different failure on the same machine is logged anew.
        if(_pullErrorLogged.TryGetValue(m.Id, out var logged) && logged == pullError) return;

        _pullErrorLogged[m.Id] = pullError;

        _logger.LogWarning(
            "machine could not pull the pool's version; it keeps serving the version it holds: pool={PoolId} machine={MachineId} version={Version} error={Error}",
            pool.Id, m.Id, pool.ImageVersion, pullError);
    }

    private sealed record LauncherHandOver(string PoolId, string LauncherImageRef, string From, DateTime StartedAt);
}
