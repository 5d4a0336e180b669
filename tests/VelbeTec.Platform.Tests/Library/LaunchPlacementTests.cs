/*
 * Exercises game-server launching and room placement against the in-memory fakes. Service builds a
 * GameServerLaunchService with a fixed clock and counters minting dep-1, room-1 and onward; it
 * either reaches the orchestrator with a stored token or hands pooled functions to a
 * PooledRoomLauncher, which the Pool helper builds over one pool of three machines. Later tests
 * run the default placement algorithm through the in-process invoker on hand-made candidate rooms
 * and check how PlacementStateCalculator ranks a room's states.
 */
using System.Text;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Matchmaking;
using VelbeTec.Platform.Application.Matchmaking.Placement;
using VelbeTec.Platform.Domain.Functions;
using VelbeTec.Platform.Domain.Provisioning;
using VelbeTec.Platform.Tests.Library.Fakes;

namespace VelbeTec.Platform.Tests.Library;

/// <summary>L8: game-server launch and placement.</summary>
public class LaunchPlacementTests
{
    private static readonly RoomScope Scope = new("prj_1", "prod", "arena");
    private static readonly DateTimeOffset Now = new(2025, 3, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>One pool at "fra" with two machines in rotation (m1, m2) and one draining (m3), all connected.</summary>
    private sealed class Pool
    {
        public readonly FakePools Pools = new();
        public readonly FakeMachines Machines = new();
        public readonly FakeRooms Rooms = new();
        public readonly FakeRoomCreation Gateway = new();
        public readonly FakeDeployments Deployments = new();
        /// <summary>
        /// Counts minted names, so each Pool's first name is room-1.
        /// </summary>
        private int _names;

        public Pool(int roomsPerMachine = 2)
        {
            // RoomsPerMachine caps how many rooms one machine may carry; the capacity test lowers
            // it to 1.
            Pools.Rows.Add("pool_fra", new MachinePool { Id = "pool_fra", ProjectId = "prj_1", Env = "prod", ExecutorSlug = "arena", RoomsPerMachine = roomsPerMachine, Region = "europe-west3", Pop = "fra", Phase = "ready" });
            foreach (var (id, state) in new[] { ("m1", "in_rotation"), ("m2", "in_rotation"), ("m3", "draining") })
                Machines.Rows.Add(id, new PoolMachine { Id = id, PoolId = "pool_fra", ProjectId = "prj_1", Env = "prod", State = state, ImageVersion = "1.4" });
            Gateway.Connected.AddRange(["m1", "m2", "m3"]);
        }

        /// <summary>
        /// Adds a room on the given host, optionally already marked closing.
        /// </summary>
        public void Room(string name, string instanceId, bool closing = false) =>
            Rooms.Add(Scope, name, instanceId).Closing = closing;

        /// <summary>
        /// Without process stores the launcher gets no deployment store or credential issuer; the
        /// clock is fixed at Now.
        /// </summary>
        public PooledRoomLauncher Launcher(bool processStores = true) => new(Pools.Port, Machines.Port, Rooms.Port, Gateway.Port, TimeSpan.FromSeconds(2.5),
            processStores ? Deployments.Port : null, processStores ? new FakeCredentials() : null, now: () => Now);

        public string NewName() => $"room-{++_names}";

        /// <summary>
        /// No region is passed unless a test sets one, and names come from NewName.
        /// </summary>
        public Task<PooledRoomPlacement> PlaceAsync(PooledRoomLauncher? launcher = null, string? region = null) =>
            (launcher ?? Launcher()).PlaceAsync(Scope, region!, NewName, null, LaunchOrigin.Player, default);
    }

    private static GameServerLaunchService Service(FakeEligibility eligibility, FakeRooms rooms, FakeReservations reservations,
        FakeSecrets? secrets = null, FakeOrchestrator? orchestrator = null, FakeDeployments? deployments = null,
        IRoomExecutorRunLookup? runs = null, IPooledRoomLauncher? pooled = null)
    {
        // Each built service has its own counters, so its first deployment is dep-1 and its first
        // room is room-1.
        var (ids, names) = (0, 0);
        return new GameServerLaunchService(eligibility.Port, rooms.Port, (secrets ?? new FakeSecrets()).Port, orchestrator ?? new FakeOrchestrator(), reservations.Port,
            now: () => Now, deployments: deployments?.Port, credentialIssuer: new FakeCredentials(),
            newDeploymentId: () => $"dep-{++ids}", newRoomName: () => $"room-{++names}", executorRuns: runs, pooledLauncher: pooled);
    }

    /// <summary>
    /// maxRooms sets the limit the quota refusal checks.
    /// </summary>
    private static FakeEligibility Config(int? maxRooms = null) => new(new MatchmakingConfig(8, TimeSpan.FromSeconds(30), maxRooms));
    private static Task<DomainException> Refused(Func<Task> act) => Assert.ThrowsAsync<DomainException>(act);
    /// <summary>
    /// Launches for player p1 in region us-east.
    /// </summary>
    private static Task<OrchestratorLaunchResult> Launch(GameServerLaunchService s, LaunchOrigin origin) => s.LaunchAsync(Scope, origin, "p1", "us-east", default);
    /// <summary>
    /// An error answer from a host, carrying the given reason.
    /// </summary>
    private static RoomCreateRequestResult No(string reason) => new(RoomCreateRequestOutcome.Error, reason);

    [Fact]
    public async Task Launch_places_a_pooled_function_on_the_least_loaded_connected_host()
    {
        var pool = new Pool();
        pool.Room("busy", "m1");
        pool.Room("closing", "m2", closing: true);
        var reservations = new FakeReservations();
        var orchestrator = new FakeOrchestrator();
        var service = Service(Config(maxRooms: 5), pool.Rooms, reservations, orchestrator: orchestrator,
            runs: new FakeExecutorRuns("platform-pooled"), pooled: pool.Launcher());

        // The padded region still matches the pool's fra pop. m1 carries busy, m2's only room is
        // closing and does not count, and the draining m3 is passed over, so m2 is asked to create
        // room-1.
        var result = await service.LaunchAsync(Scope, LaunchOrigin.Player, "player-1", " fra ", default);

        // The result names the chosen host with the pool's region and pop; m2 is not a process
        // host, so no launch credential is sent.
        Assert.Equal(new OrchestratorLaunchResult("m2", "europe-west3", "fra"), result);
        Assert.Equal(("m2", "room-1", (RoomLaunchCredential?)null), Assert.Single(pool.Gateway.Asks));
        Assert.Empty(orchestrator.Requests);
        // A successful launch leaves its reservation in place.
        Assert.True(reservations.Held.ContainsKey(Scope));
    }

    [Fact]
    public async Task Token_launch_hands_the_orchestrator_one_credential_and_finalizes_a_failed_deployment()
    {
        var secrets = new FakeSecrets();
        // The secret is stored base64-encoded; the service decodes it into the token the
        // orchestrator receives.
        secrets.Secrets.Add(new Secret { ProjectId = "prj_1", Env = "prod", Name = GameServerLaunchService.OrchestratorTokenSecretName, ValueCipher = Convert.ToBase64String(Encoding.UTF8.GetBytes("edg-token")) });
        var orchestrator = new FakeOrchestrator();
        var deployments = new FakeDeployments();
        var reservations = new FakeReservations();
        var service = Service(Config(), new FakeRooms(), reservations, secrets, orchestrator, deployments);

        Assert.Equal("edg-room-1", (await Launch(service, LaunchOrigin.Server)).DeploymentId);
        // The request carries the decoded token, the issuer's base address and a credential minted
        // for dep-1 and room-1.
        Assert.Equal(new OrchestratorLaunchRequest("prj_1", "prod", "arena", "us-east", "edg-token", "https://api.test", "room-1", "tok:dep-1:room-1"), orchestrator.Requests[0]);
        Assert.Equal(("room-1", DeploymentState.Launched), (deployments.Launches["dep-1"].ExpectedRoomName, deployments.Launches["dep-1"].State));

        orchestrator.FailWith = OrchestratorFailureKind.CapacityRefused;
        // The failed launch is still recorded as dep-2 and then marked failed with the thrown kind
        // and message; CapacityRefused maps to 503 and the reservation is released.
        var ex = await Refused(() => Launch(service, LaunchOrigin.Player));
        Assert.Equal((503, "orchestrator_capacity"), (ex.Status, ex.Code));
        var failed = deployments.Launches["dep-2"];
        Assert.Equal((DeploymentState.Failed, OrchestratorFailureKind.CapacityRefused, "upstream said no"), (failed.State, failed.FailureKind, failed.FailureDetail));
        Assert.Empty(reservations.Held);

        orchestrator.FailWith = OrchestratorFailureKind.Unreachable;
        Assert.Equal("orchestrator_unreachable", (await Refused(() => Launch(service, LaunchOrigin.Server))).Code);
    }

    [Fact]
    public async Task Launch_refuses_in_order_and_releases_only_a_reservation_it_took()
    {
        var reservations = new FakeReservations();
        var full = new Pool();
        full.Room("r1", "m1");
        full.Room("r2", "m1", closing: true);
        // One open room against a limit of 1 is refused with 429 before any reservation is taken.
        // The closing r2 is not counted, which is why a limit of 2 below gets past the quota
        // check.
        var quota = await Refused(() => Launch(Service(Config(maxRooms: 1), full.Rooms, reservations), LaunchOrigin.Player));
        Assert.Equal((429, "room_quota_exceeded"), (quota.Status, quota.Code));
        Assert.Empty(reservations.Held);

        // No token: the player's reservation is released; a second launch while one is pending is refused.
        var service = Service(Config(maxRooms: 2), full.Rooms, reservations);
        // With no token secret the reservation is taken and then released once, and the call fails
        // with 409.
        var missing = await Refused(() => Launch(service, LaunchOrigin.Player));
        Assert.Equal((409, "orchestrator_not_configured", 1), (missing.Status, missing.Code, reservations.Releases));
        // A reservation held by another player that expires 60 seconds from Now.
        reservations.Held[Scope] = new LaunchReservation(Now, Now.AddSeconds(60), LaunchOrigin.Player, "p0");
        var pending = await Refused(() => Launch(service, LaunchOrigin.WaitLoop));
        // The retry hint is the time left on that reservation, 60 seconds.
        Assert.Equal((429, 60), (pending.Status, pending.RetryAfterSeconds!.Value));
        await Refused(() => Launch(service, LaunchOrigin.Server));
        // Neither refused call released the reservation it found held, so the count stays 1.
        Assert.Equal(1, reservations.Releases);

        // A pooled function with no pooled launcher fails rather than falling back to the token path.
        reservations.Held.Clear();
        var noLauncher = Service(Config(), new FakeRooms(), reservations, runs: new FakeExecutorRuns("platform-pooled"));
        Assert.Equal("room_host_unavailable", (await Refused(() => Launch(noLauncher, LaunchOrigin.Player))).Code);
        Assert.Empty(reservations.Held);
    }

    [Fact]
    public async Task Pooled_placement_refuses_by_pool_state_region_readiness_and_capacity()
    {
        // Places through the default launcher with an optional region and returns the refusal.
        Task<DomainException> Refusal(Pool p, string? region = null) => Refused(() => p.PlaceAsync(region: region));

        var none = new Pool();
        none.Pools.Rows.Clear();
        Assert.Equal("room_host_unavailable", (await Refusal(none)).Code);
        var destroying = new Pool();
        destroying.Pools.Rows["pool_fra"].Phase = "destroying";
        Assert.Contains("being destroyed", (await Refusal(destroying)).Detail);
        // iad does not match fra, the pool's only pop.
        Assert.Equal("region_unavailable", (await Refusal(new Pool(), region: "iad")).Code);

        var unready = new Pool();
        unready.Gateway.Connected.Remove("m1");
        unready.Gateway.Connected.Remove("m2");
        var notReady = await Refusal(unready);
        // With only the draining m3 connected no host is ready; the refusal carries a retry hint
        // of 3 seconds.
        Assert.Equal(("room_host_unavailable", 3), (notReady.Code, notReady.RetryAfterSeconds!.Value));

        var atCeiling = new Pool(roomsPerMachine: 1);
        atCeiling.Room("a", "m1");
        atCeiling.Room("b", "m2");
        // With one room per machine both in-rotation machines are full, and the refusal comes
        // before any host is asked.
        Assert.Equal("room_host_capacity_exhausted", (await Refusal(atCeiling)).Code);
        Assert.Empty(atCeiling.Gateway.Asks);
    }

    [Fact]
    public async Task Pooled_placement_retries_a_name_conflict_and_reports_how_the_hosts_answered()
    {
        var pool = new Pool();
        pool.Room("room-2", "m1");
        // The gateway rejects room-1 as a name conflict and accepts any other name.
        pool.Gateway.Answer = (_, room) => room == "room-1" ? No("room_name_conflict") : RoomCreateRequestResult.Ok;
        var placed = await pool.PlaceAsync();
        // m2 carries no room, so it is asked first; the minted "room-2" is taken, so the retry uses "room-3".
        Assert.Equal(("m2", "room-3"), (placed.InstanceId, placed.RoomName));

        Task<DomainException> Answering(params RoomCreateRequestResult[] answers)
        {
            var (p, i) = (new Pool(), 0);
            // Answers are handed out in order, one per ask, wrapping around to the first.
            p.Gateway.Answer = (_, _) => answers[i++ % answers.Length];
            return Refused(() => p.PlaceAsync());
        }
        Assert.Equal("room_refused", (await Answering(No("content_refused"))).Code);
        Assert.Equal("room_host_capacity_exhausted", (await Answering(No("room_quota_exceeded"))).Code);
        // When one host is unreachable and the other refuses, the code is room_unreachable.
        Assert.Equal("room_unreachable", (await Answering(RoomCreateRequestResult.Unreachable, No("draining"))).Code);
        Assert.Equal("room_unreachable", (await Answering(new RoomCreateRequestResult(RoomCreateRequestOutcome.Timeout))).Code);
        // Two hosts refusing for different reasons give room_host_unavailable, with the reasons
        // listed in the order the hosts answered.
        var refused = await Answering(No("draining"), No("room_quota_exceeded"));
        Assert.Equal("room_host_unavailable", refused.Code);
        Assert.Contains("draining, room_quota_exceeded", refused.Detail);
    }

    [Fact]
    public async Task Process_hosts_record_each_launch_and_fail_the_ones_whose_room_was_not_created()
    {
        var pool = new Pool();
        pool.Gateway.ProcessHosts.UnionWith(["m1", "m2"]);
        // m1 rejects every room with bad_image and m2 accepts.
        pool.Gateway.Answer = (host, _) => host == "m1" ? No("bad_image") : RoomCreateRequestResult.Ok;

        // Both hosts are empty; m1 is asked first with room-1 and fails, and m2 gets the next
        // name, room-2.
        var placed = await pool.PlaceAsync();

        Assert.Equal("m2", placed.InstanceId);
        Assert.True(placed.StartsAProcess);
        // The deployment recorded for m1's attempt is kept and marked failed with the host's
        // reason.
        var failed = pool.Deployments.Launches.Values.Single(d => d.MachineId == "m1");
        Assert.Equal((DeploymentState.Failed, "bad_image"), (failed.State, failed.FailureDetail));
        var started = pool.Deployments.Launches[placed.ProcessDeploymentId!];
        // The image reference joins the executor slug and the machine's image version, arena and
        // 1.4.
        Assert.Equal((DeploymentState.Launched, "room-2", "arena:1.4"), (started.State, started.ExpectedRoomName, started.ImageRef));
        // The second ask, to m2, carries the credential for that same deployment.
        Assert.Equal(placed.ProcessDeploymentId, pool.Gateway.Asks[1].Launch!.DeploymentId);

        var bare = new Pool();
        bare.Gateway.ProcessHosts.UnionWith(["m1", "m2"]);
        // Process hosts need the deployment store and credential issuer; without them placement is
        // refused before any host is asked.
        Assert.Equal("room_host_unavailable", (await Refused(() => bare.PlaceAsync(bare.Launcher(processStores: false)))).Code);
        Assert.Empty(bare.Gateway.Asks);
    }

    [Fact]
    public async Task A_live_unbound_pooled_process_hosts_rooms_for_its_machine()
    {
        var pool = new Pool();
        pool.Gateway.Connected.Clear();
        // The connected ids here are deployment ids of pooled processes rather than machine ids.
        pool.Gateway.Connected.AddRange(["dpp_live", "dpp_dead", "dpp_bound"]);
        LaunchedDeployment Process(string id, string? room, DeploymentState state, string machine) =>
            new("prj_1", "prod", "arena", id, room, "europe-west3", state, LaunchOrigin.Server, Now, null, null, "platform-pooled", MachineId: machine);
        // dpp_dead is dead and dpp_bound already has a room, both on m1; dpp_live is registered,
        // has no room and runs on the in-rotation m2.
        pool.Deployments.Launches["dpp_dead"] = Process("dpp_dead", null, DeploymentState.Dead, "m1");
        pool.Deployments.Launches["dpp_bound"] = Process("dpp_bound", "room-x", DeploymentState.Registered, "m1");
        pool.Deployments.Launches["dpp_live"] = Process("dpp_live", null, DeploymentState.Registered, "m2");

        var placed = await pool.PlaceAsync();

        // Only dpp_live is asked, and it is the instance returned.
        Assert.Equal("dpp_live", placed.InstanceId);
        Assert.Equal(["dpp_live"], pool.Gateway.Asks.Select(a => a.Instance));
    }

    /// <summary>
    /// Builds a candidate with the given players, reservations and capacity, registered at Now;
    /// open, draining and reservationOnly set its flags.
    /// </summary>
    private static CandidateRoom Room(string name, int players, int reservations = 0, int capacity = 4, bool open = true, bool draining = false, bool reservationOnly = false) =>
        new(name, players, reservations, capacity, open, draining, null, Now, "open", reservationOnly);

    /// <summary>
    /// Runs the default algorithm through the in-process invoker; a room that must be started is
    /// named minted, and seed feeds the random strategy.
    /// </summary>
    private static async Task<PlacementVerdict> DecideAsync(PlacementConfig config, string? affinity, bool returning, long seed, params CandidateRoom[] rooms) =>
        await new InProcessDecisionInvoker(new DefaultPlacementAlgorithm()).InvokeAsync(
            new PlacementInput(new PlacementRequest(Scope, "p1", affinity, 0, "minted", returning), rooms, config, seed), default);

    [Fact]
    public async Task Decide_places_by_the_manifest_fill_strategy_and_starts_a_room_when_none_fits()
    {
        var config = await new ManifestDefaultConfigResolver().ResolveAsync(Scope, "default", default);
        // c holds 3 players plus 1 reservation in 4 seats and is full, d is closed and e is
        // draining, leaving a and b.
        CandidateRoom[] rooms = [Room("a", 1), Room("b", 2), Room("c", 3, reservations: 1), Room("d", 3, open: false), Room("e", 3, draining: true)];

        // The manifest default picks b, the room with more players, while Even picks a, the
        // emptier one.
        Assert.Equal(PlacementVerdict.Place("b"), await DecideAsync(config, null, false, 0, rooms));
        Assert.Equal(PlacementVerdict.Place("a"), await DecideAsync(config with { FillStrategy = PlacementFillStrategy.Even }, null, false, 0, rooms));
        // With at most 2 players per match, b already has 2, so only a fits.
        Assert.Equal(PlacementVerdict.Place("a"), await DecideAsync(config with { MaxPlayersPerMatch = 2 }, null, false, 0, rooms));
        // When only the full room is offered, the verdict starts the minted room.
        Assert.Equal(PlacementVerdict.Start("minted"), await DecideAsync(config, null, false, 0, Room("c", 3, reservations: 1)));
    }

    [Fact]
    public async Task Decide_keeps_returning_players_in_their_room_and_falls_back_to_reservation_only_rooms()
    {
        var config = PlacementConfig.ManifestDefault;
        // A returning player goes back to the affinity room even though it is closed and full.
        Assert.Equal(PlacementVerdict.Place("home"), await DecideAsync(config, "home", true, 0, Room("home", 4, open: false), Room("a", 1)));
        // A player who is not returning passes over the full home room.
        Assert.Equal(PlacementVerdict.Place("a"), await DecideAsync(config, "home", false, 0, Room("home", 4), Room("a", 1)));
        // r3's 4 reservations fill its capacity of 4; of r1 and r2, r2 with more reservations
        // wins.
        Assert.Equal(PlacementVerdict.Place("r2"), await DecideAsync(config, null, false, 0,
            Room("r1", 0, reservations: 1, reservationOnly: true), Room("r2", 0, reservations: 3, reservationOnly: true), Room("r3", 0, reservations: 4, reservationOnly: true)));

        var random = config with { FillStrategy = PlacementFillStrategy.Random };
        CandidateRoom[] many = [.. Enumerable.Range(0, 12).Select(i => Room($"room-{i}", 1))];
        var picks = new List<string?>();
        // Each seed yields one pick; repeating seed 3 must give the same room, and across eight
        // seeds more than one room must come up.
        for (var seed = 0; seed < 8; seed++) picks.Add((await DecideAsync(random, null, false, seed, many)).RoomName);
        Assert.Equal((await DecideAsync(random, null, false, 3, many)).RoomName, picks[3]);
        Assert.True(picks.Distinct().Count() > 1);
    }

    [Fact]
    public void Placement_state_prefers_closing_then_self_closed_then_draining_then_full()
    {
        // Every entry has capacity 8 and is registered at Now.
        RoomEntry Entry(int players, bool open = true, bool closing = false) =>
            new() { ProjectId = "prj_1", Env = "prod", FunctionSlug = "arena", RoomName = "r", Players = players, Capacity = 8, Open = open, Closing = closing, RegisteredAt = Now };
        // 3300 seconds in, which is 300 seconds before the 3600-second mark.
        var lateInLife = Now.AddSeconds(3300);

        // A room with all 8 players, inside the last 300 seconds, drains with cause lifetime until
        // registration plus 3600 seconds, so draining outranks full.
        var draining = PlacementStateCalculator.Compute(Entry(8), 0, 3600, 300, lateInLife);
        Assert.Equal((RoomPlacementState.Draining, "lifetime", Now.AddSeconds(3600)), (draining.State, draining.DrainCause, draining.DrainUntil!.Value));
        // One second earlier the same window has not begun and the room is open.
        Assert.Equal(RoomPlacementState.Open, PlacementStateCalculator.Compute(Entry(6), 1, 3600, 300, lateInLife.AddSeconds(-1)).State);
        // With the third argument null there is no lifetime drain, and this room reports Full.
        Assert.Equal(RoomPlacementState.Full, PlacementStateCalculator.Compute(Entry(6), 2, null, 300, lateInLife).State);
        // A room that closed itself reports SelfClosed even inside the drain window.
        Assert.Equal(RoomPlacementState.SelfClosed, PlacementStateCalculator.Compute(Entry(1, open: false), 0, 3600, 300, lateInLife).State);
        var closing = PlacementStateCalculator.Compute(Entry(1, open: false, closing: true), 0, 3600, 300, lateInLife);
        // A closing room ranks above all others; its wire name is session_closing and its open
        // flag is false.
        Assert.Equal(("session_closing", false), (PlacementStateCalculator.ToWireName(closing.State), closing.OpenFlag));
    }
}
