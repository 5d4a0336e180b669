using VelbeTec.Platform.Application.Schemas;

namespace VelbeTec.Platform.Application.Common;

public sealed partial class DomainException : Exception
{
    /// <summary>
    /// The hint is spliced into three details mid-sentence, so it starts lower-case and carries no
    /// closing period. Each caller adds the "." or the ", or ..." that follows it.
    /// </summary>
    private const string CreatePoolHint = "create one on the game server's Hosting tab in the admin, or with the VelbeTec MCP tool `set_machine_pool`";

    /// <summary>
    /// Most factories fix the status; GameServerExternal takes it from the caller.
    /// </summary>
    public int Status { get; }
    /// <summary>
    /// Codes are not unique per factory: room_host_unavailable, room_unreachable and unavailable
    /// each come from several factories. Callers branch on the code, so a new factory that reuses
    /// one joins that class.
    /// </summary>
    public string Code { get; }
    /// <summary>
    /// Titles repeat across codes ("Conflict", "Forbidden", "Unprocessable entity"), so the title
    /// alone never identifies the error.
    /// </summary>
    public string Title { get; }
    /// <summary>
    /// Detail is null where the title says enough, as in NotFound and Validation, and wherever an
    /// optional detail is passed as null.
    /// </summary>
    public string? Detail { get; }
    /// <summary>
    /// This is filled only through the constructor's fifth argument: Validation and the region,
    /// pop, provider, machine type and image factories. Its keys are request field names.
    /// </summary>
    public IReadOnlyDictionary<string, string[]>? Errors { get; }
    /// <summary>
    /// This is set by object initializer after construction, so only the factories that assign it
    /// carry a wait. All others leave it null.
    /// </summary>
    public int? RetryAfterSeconds { get; init; }
    /// <summary>
    /// This is null unless a factory sets it. Keys are snake_case body names such as row_count,
    /// limit_bytes and required_roles.
    /// </summary>
    public IReadOnlyDictionary<string, object?>? Extensions { get; init; }
    /// <summary>
    /// The blocking entities behind an <c>in_use</c> 409, in stable order, capped by
    /// the producing rule. Serialised as a <c>references</c> array on the problem body
    /// (FEATURE/delete_constraints S5/R4).
    /// </summary>
    public IReadOnlyList<UsageEntryDto>? References { get; init; }

    /// <summary>
    /// This uses code bad_request. The overload below keeps the title but lets the caller choose
    /// the code.
    /// </summary>
    public static DomainException BadRequest(string detail) => new(400, "bad_request", "Bad request", detail);
    public static DomainException BadRequest(string code, string detail) => new(400, code, "Bad request", detail);

    /// <summary>A SKU the backend refused to store — the same rule as the column CHECK, phrased humanly.</summary>
    public static DomainException InvalidSkuFormat(string sku)
        => new(400, "invalid_sku_format", "Invalid SKU format",
            $"SKU '{sku}' is not allowed: lowercase Latin letters, digits and underscores only, 1 to 64 characters.");

    /// <summary>
    /// Both numbers go into extensions as well as into the text. With requested 500 and max 100,
    /// the detail reads "between 1 and 100; 500 was requested", and extensions hold limit 500 and
    /// max_limit 100.
    /// </summary>
    public static DomainException LimitOutOfRange(int requested, int max)
        => new(400, "limit_out_of_range", "Limit out of range",
            $"The 'limit' page size must be between 1 and {max}; {requested} was requested. "
            + "Walk the result set with the cursor from the previous page instead of raising the page size.")
        { Extensions = new Dictionary<string, object?> { ["limit"] = requested, ["max_limit"] = max } };
    /// <summary>
    /// Without a detail, Detail stays null; no default text is supplied here, unlike DeviceBanned.
    /// </summary>
    public static DomainException Unauthenticated(string? detail = null) => new(401, "unauthenticated", "Unauthenticated", detail);
    public static DomainException Forbidden(string? detail = null) => new(403, "forbidden", "Forbidden", detail);
    /// <summary>
    /// Extensions hold the role list itself, while the detail holds it comma-joined. The code
    /// differs from forbidden even though the title is the same.
    /// </summary>
    public static DomainException InsufficientRole(IReadOnlyList<string> requiredRoles)
        => new(403, "insufficient_role", "Forbidden",
            $"This operation requires one of: {string.Join(", ", requiredRoles)}.")
        { Extensions = new Dictionary<string, object?> { ["required_roles"] = requiredRoles } };
    /// <summary>
    /// A given detail replaces the default whole. This refusal stops new player identities on the
    /// device; PlayerBanned below stops session issue.
    /// </summary>
    public static DomainException DeviceBanned(string? detail = null) => new(403, "device_banned", "Device banned",
        detail ?? "This device is banned from creating new player identities.");

    /// <summary>
    /// One device holds one guest account (players/locality S1).
    /// </summary>
    public static DomainException DeviceAlreadyBound(string holderPlayerId)
        => new(409, "device_already_bound", "Conflict",
            $"Player {holderPlayerId} is already bound to this device. One device holds one guest account: move that account off first.")
        { Extensions = new Dictionary<string, object?> { ["player_id"] = holderPlayerId } };

    /// <summary>
    /// A given detail replaces the default. This shares the 403 class with player_suspended, and
    /// only the code separates a ban from a suspension.
    /// </summary>
    public static DomainException PlayerBanned(string? detail = null) => new(403, "player_banned", "Player banned",
        detail ?? "This player is banned and cannot be issued a session.");

    /// <summary>
    /// A suspended player — timed, auto-clears; refused at the same gate as a ban (identity/S4, Q8).
    /// </summary>
    public static DomainException PlayerSuspended(string? detail = null) => new(403, "player_suspended", "Player suspended",
        detail ?? "This player is suspended and cannot be issued a session.");
    /// <summary>
    /// The title is built from what, so NotFound("Pool") is titled "Pool not found"; Detail stays
    /// null.
    /// </summary>
    public static DomainException NotFound(string what) => new(404, "not_found", $"{what} not found", null);
    public static DomainException ExampleReadOnly(string? detail = null) => new(403, "example_read_only", "Forbidden on example project",
        detail ?? "This operation is not available on the example project.");
    /// <summary>
    /// Platform-owned schema elements refuse every change here, while CodeSchemaReadOnly below
    /// still allows data edits.
    /// </summary>
    public static DomainException SystemSchemaReadOnly(string? detail = null) => new(403, "system_schema_read_only", "Forbidden on system schema",
        detail ?? "This schema element is platform-owned and cannot be modified.");
    public static DomainException CodeSchemaReadOnly(string? detail = null)
        => new(403, "code_schema_read_only", "Forbidden on code-sourced schema",
            detail ?? "This schema element's structure is sourced from code and cannot be edited here. Push the change from code instead; editing its data is unaffected.");
    /// <summary>
    /// These three share the title "Forbidden" and always take a detail; only the code says which
    /// access was refused.
    /// </summary>
    public static DomainException TableReadForbidden(string detail) => new(403, "table_read_forbidden", "Forbidden", detail);
    public static DomainException TableWriteForbidden(string detail) => new(403, "table_write_forbidden", "Forbidden", detail);
    public static DomainException PlayerReadForbidden(string detail) => new(403, "player_read_forbidden", "Forbidden", detail);
    /// <summary>
    /// This is 422 rather than 403 because the request lacks the acting player that a player-owned
    /// entity requires.
    /// </summary>
    public static DomainException ActingPlayerRequired(string? detail = null)
        => new(422, "acting_player_required", "Unprocessable entity",
            detail ?? "This entity is player-owned; the write must carry an acting player.");
    /// <summary>
    /// The caller supplies the code, and the title is always "Conflict".
    /// </summary>
    public static DomainException Conflict(string code, string message) => new(409, code, "Conflict", message);

    public static DomainException RoomConfigurationInUse(string message) => new(409, "room_configuration_in_use", "Conflict", message);
    public static DomainException RoomOwnedByOtherInstance(string message) => new(409, "room_owned_by_other_instance", "Conflict", message);
    /// <summary>
    /// This is 422 while its neighbours are 409, because the mismatch is in the request's own
    /// instance id.
    /// </summary>
    public static DomainException InstanceIdMismatch(string message) => new(422, "instance_id_mismatch", "Unprocessable entity", message);

    /// <summary>
    /// 410 tells a client that the endpoint itself is gone, not just the token. The detail names
    /// where redemption happens now.
    /// </summary>
    public static DomainException ReservationConsumeRetired()
        => new(410, "reservation_consume_retired", "Gone",
            "POST /matchmaking/{functionSlug}/reservations/{token}:consume is retired (PSV-2570). A reservation is redeemed by the room's room_presence join frame on the dial-in uplink after a ticket_offer (contracts/presentation/uplink.md section 1.2).");

    /// <summary>
    /// This is 422, not 410, because the heartbeat is still served and only these body fields are
    /// refused.
    /// </summary>
    public static DomainException RosterArrayRetired()
        => new(422, "roster_array_retired", "Unprocessable entity",
            "The heartbeat roster array (roster / roster_seq) is retired (PSV-2570). Send roster_hash and roster_count; the full roster travels only on the uplink's roster frame when the platform answers roster_check: mismatch.");

    /// <summary>
    /// The cluster resolves the region from the deployment point, so the only accepted choices are
    /// to omit it or to send pointRegion. Errors is keyed "region".
    /// </summary>
    public static DomainException PoolRegionMismatch(string requested, string pointRegion, string pop)
        => new(422, "pool_region_mismatch", "Unprocessable entity",
            $"The pool's region is resolved by the cluster from its deployment point '{pop}' ('{pointRegion}') and cannot be chosen; " +
            $"'{requested}' was requested. Omit region, or send '{pointRegion}'.",
            new Dictionary<string, string[]>
            {
                ["region"] = new[] { $"must equal the region of deployment point '{pop}', '{pointRegion}'." },
            });

    /// <summary>
    /// Errors is keyed "pop" to match the request field. Both the detail and the field message list
    /// the offered points through DeclaredOrNothing.
    /// </summary>
    public static DomainException PopNotOffered(string requested, IEnumerable<string> offered)
        => new(422, "pop_not_offered", "Unprocessable entity",
            $"Deployment point '{requested}' is not offered by this cluster: Cluster__Pops declares {DeclaredOrNothing(offered)}. " +
            "The offered points are read on GET /health (cluster.pops); choose one of them.",
            new Dictionary<string, string[]>
            {
                ["pop"] = new[] { "must be one of the cluster's offered deployment points: " + DeclaredOrNothing(offered) + "." },
            });

    /// <summary>
    /// This is 409 rather than 422 because the request is well-formed and the cluster's deploy
    /// configuration blocks it. No pool field can change that.
    /// </summary>
    public static DomainException ClusterPopNotDeclared()
        => new(409, "cluster_pop_not_declared", "Conflict",
            "This cluster has declared no deployment point (Cluster__Pop / Cluster__Pops), so no machine pool can be created on it, and a pool that already exists cannot be read or changed by its point — its machines keep running. The offered points are set in the cluster's deploy configuration, not on the pool.");

    /// <summary>
    /// This follows the same 409 pattern as a missing deployment point: the fix is in cluster
    /// configuration.
    /// </summary>
    public static DomainException ClusterRegionNotDeclared()
        => new(409, "cluster_region_not_declared", "Conflict",
            "This cluster has declared no region (Cluster__Region), so no machine pool can be created on it. The region is set in the cluster's deploy configuration, not on the pool.");

    /// <summary>
    /// This has the same shape as the region mismatch: omit the field or echo the cluster value.
    /// Errors is keyed by the body field.
    /// </summary>
    public static DomainException PoolProviderMismatch(string requested, string clusterProvider)
        => new(422, "pool_provider_mismatch", "Unprocessable entity",
            $"The pool's provider is the cluster's ('{clusterProvider}') and cannot be chosen; '{requested}' was requested. " +
            "Omit provider, or send the cluster's.",
            new Dictionary<string, string[]>
            {
                ["provider"] = new[] { $"must equal the cluster provider '{clusterProvider}'." },
            });

    public static DomainException PoolMachineTypeMismatch(string requested, string clusterMachineType)
        => new(422, "pool_machine_type_mismatch", "Unprocessable entity",
            $"The pool's machine type is the cluster's ('{clusterMachineType}') and cannot be chosen; '{requested}' was requested. " +
            "Omit machine_type, or send the cluster's.",
            new Dictionary<string, string[]>
            {
                ["machine_type"] = new[] { $"must equal the cluster machine type '{clusterMachineType}'." },
            });

    /// <summary>
    /// This is 409 for the same reason as a missing region: no request can supply the provider.
    /// </summary>
    public static DomainException ClusterProviderNotDeclared()
        => new(409, "cluster_provider_not_declared", "Conflict",
            "This cluster has declared no machine provider (Provisioning:Provider), so no machine pool can be created on it. The provider is set in the cluster's deploy configuration, not on the pool.");

    public static DomainException ClusterMachineTypeNotDeclared()
        => new(409, "cluster_machine_type_not_declared", "Conflict",
            "This cluster has declared no machine type (Provisioning:MachineType), so no machine pool can be created on it. The machine type is set in the cluster's deploy configuration, not on the pool.");

    /// <summary>
    /// Here offered holds the declared cluster modes, and pools need 'platform-infra' among them.
    /// </summary>
    public static DomainException ClusterPoolsNotDeclared(IEnumerable<string> offered)
        => new(409, "cluster_pools_not_declared", "Conflict",
            "This cluster does not run machine pools: Cluster__Modes declares " + DeclaredOrNothing(offered) +
            " and not 'platform-infra', so no machine pool can be created on it. Pools are declared in the cluster's deploy configuration; there is no project setting to move. A pool that already exists keeps running.");

    /// <summary>
    /// offered is enumerated on every call. PopNotOffered calls this twice, so a deferred sequence
    /// is evaluated twice and must yield the same items both times for the two texts to agree.
    /// </summary>
    private static string DeclaredOrNothing(IEnumerable<string> offered)
    {
        // Blank and whitespace-only entries are dropped before joining. So ["fra", " ", "ams"]
        // reads "fra, ams", and a list of only blanks reads the same as an empty one.
        var declared = string.Join(", ", offered.Where(o => !string.IsNullOrWhiteSpace(o)));
        // An empty join is replaced with the word "nothing", so "declares nothing" still reads as
        // a sentence when no point or mode is configured.
        return declared.Length != 0 ? declared : "nothing";
    }

    /// <summary>
    /// The room count appears only in the detail; no extension carries it.
    /// </summary>
    public static DomainException PoolInUse(int hostedRooms)
        => new(409, "pool_in_use", "Conflict",
            $"{hostedRooms} room(s) are registered on this pool's machines; close every room before destroying the pool.");

    /// <summary>
    /// The code is invalid_state_transition, not a machine-specific one. Any backward move and any
    /// second entry into draining are refused.
    /// </summary>
    public static DomainException InvalidMachineTransition(string from, string to)
        => new(409, "invalid_state_transition", "Conflict",
            $"A machine in state '{from}' cannot move to '{to}'; the lifecycle is strictly forward " +
            "(requested -> booting -> ready -> in_rotation -> draining -> dead) and draining is only entered once.");

    /// <summary>
    /// The detail sets the order: re-tag the instance first, then release the row. A released row
    /// whose instance still carries this pool's tag is destroyed by the next sweep.
    /// </summary>
    public static DomainException MachineStillTagged(string machineId, string providerMachineId)
        => new(409, "machine_still_tagged", "Conflict",
            $"Instance '{providerMachineId}' of machine '{machineId}' is still listed under this pool's tag. Move its velbetec-pool tag " +
            "to the pool that will serve it first, then release the row; released while still tagged, the very next sweep would destroy it as a second instance under the machine's tag.");

    /// <summary>
    /// One instance maps to at most one live row. The claimant is named so the caller knows which
    /// row to release.
    /// </summary>
    public static DomainException MachineAlreadyClaimed(string providerMachineId, string claimedBy)
        => new(409, "machine_already_claimed", "Conflict",
            $"Instance '{providerMachineId}' is already claimed by live machine row '{claimedBy}'. Release that row first; an instance belongs to one live row at a time.");

    /// <summary>
    /// operation is dropped into "it refuses to {operation}", so it must be a verb phrase. The
    /// refusal depends only on the cluster setting, which is why the detail promises the same
    /// answer on every repeat.
    /// </summary>
    public static DomainException MachineRetirementManual(string operation)
        => new(409, "machine_retirement_manual", "Conflict",
            $"This cluster does not retire machines (Provisioning:MachineRetirement is manual), so it refuses to {operation}: no platform operation destroys an instance here. The instance keeps running at the provider and is reclaimed there by hand; to take a machine out of the pool use :drain, and to forget a row whose instance is already gone or re-tagged use :release. Repeating this request gives the same answer.");

    /// <summary>
    /// This is 503, not 409: the request is valid, but the cluster lacks the driver it names.
    /// </summary>
    public static DomainException MachineProviderNotConfigured(string provider)
        => new(503, "machine_provider_not_configured", "Service unavailable",
            $"No machine provider driver named '{provider}' is registered on this cluster (Provisioning:Provider); the pool cannot create or destroy machines until one is.");

    /// <summary>
    /// Errors is keyed image_version so the pool form can mark that field.
    /// </summary>
    public static DomainException ImageVersionNotFound(string image, string tag)
        => new(422, "image_version_not_found", "Unprocessable entity",
            $"The project's repository holds no tag '{tag}' of image '{image}'. Push it first (GET /server-images lists what is held), " +
            "or name a tag that exists.",
            new Dictionary<string, string[]>
            {
                ["image_version"] = new[] { $"tag '{tag}' of image '{image}' is not held by the registry." },
            });

    public static DomainException ImageArchitectureMismatch(string image, string tag, string found, string @required)
        => new(422, "image_architecture_mismatch", "Unprocessable entity",
            $"Image '{image}:{tag}' was built for '{found}', but the pool's machines run '{@required}'. A mismatched image starts " +
            $"and dies before uplink_hello while the provider reports the machine healthy; rebuild it for the right platform (docker build --platform linux/{@required}).",
            new Dictionary<string, string[]>
            {
                ["image_version"] = new[] { $"architecture '{found}' does not include '{@required}'." },
            });

    /// <summary>
    /// envs is comma-joined. The detail covers both a pool whose current version is this tag and a
    /// machine still running it.
    /// </summary>
    public static DomainException ImageVersionInUse(string image, string tag, IReadOnlyList<string> envs)
        => new(409, "image_version_in_use", "Conflict",
            $"Tag '{tag}' of image '{image}' is the running version of, or still runs on a machine of, the pool in env(s) {string.Join(", ", envs)}. Set another version and let the rollout finish before removing it.");

    /// <summary>
    /// The error is retryable, but no RetryAfterSeconds is set, so the caller picks its own wait.
    /// </summary>
    public static DomainException PoolTlsNotReady(string poolId)
        => new(409, "pool_tls_not_ready", "Conflict",
            $"Pool '{poolId}' holds no valid TLS certificate yet. The platform obtains one wildcard per pool over ACME DNS-01 and a machine is bought only once it exists, so this answer means the certificate lapsed or is being renewed; retry.");

    /// <summary>
    /// This is 503 rather than 422 because the refusal comes from cluster wiring, not from the
    /// request.
    /// </summary>
    public static DomainException ImageRegistryNotConfigured()
        => new(503, "image_registry_not_configured", "Service unavailable",
            "This cluster has no server-image registry wired (neither Deployment:ProjectId nor PLATFORM_GCP_PROJECT names a GCP project), so it can neither hold images nor validate a pool's image_version. Only an in-memory pool, which pulls nothing, may be created here.");

    /// <summary>
    /// The ticket offer did not reach the room in time. Retryable; carries
    /// retry_after, and the client keeps its token and calls offer again.
    /// </summary>
    public static DomainException RoomUnreachable(string roomName, int retryAfterSeconds)
        => new(503, "room_unreachable", "Room unreachable",
            $"'{roomName}' did not answer the ticket offer in time.")
        { RetryAfterSeconds = retryAfterSeconds };

    /// <summary>
    /// No connected instance of the function declares the <c>room_create</c> capability
    /// with budget to spare, so the request was refused before asking any instance.
    /// No fallback to launch-on-demand is taken (ADR-004).
    /// </summary>
    public static DomainException RoomHostUnavailable(string functionSlug) => new(503, "room_host_unavailable", "Room host unavailable",
        $"No connected instance of '{functionSlug}' declares the room_create capability with budget to spare; the request was refused before asking any instance. No fallback to launching a new server was taken.");

    /// <summary>
    /// The function's env has no machine pool (contracts/presentation/machines.md S7);
    /// <paramref name="hostingMode"/> picks the detail: <c>process-per-room</c> is hosted
    /// only through a pool, no declaration gets the plain detail, and every other shape
    /// also names a studio-run server as the alternative.
    /// </summary>
    public static DomainException RoomHostNoMachinePool(string functionSlug, string? hostingMode)
    {
        // The switch matches the declared hosting mode exactly. Only "process-per-room" gets the
        // pool-only wording, and only a null mode gets the plain wording. Every other string,
        // including one this switch does not know, falls to the discard and also offers a
        // studio-run server with room_create as the alternative.
        var detail = hostingMode switch
        {
            "process-per-room" =>
                $"'{functionSlug}' has no machine pool in this env, so VelbeTec hosting cannot start a server for it. " +
                $"A process-per-room server is hosted only through a machine pool: {CreatePoolHint}.",
            null =>
                $"'{functionSlug}' has no machine pool in this env, so VelbeTec hosting cannot start a server for it: {CreatePoolHint}.",
            _ =>
                $"'{functionSlug}' has no machine pool in this env, and no server the studio runs itself is connected " +
                $"with the room_create capability. To host rooms, {CreatePoolHint}, or start a studio-run server " +
                "that dials the uplink and declares room_create.",
        };
        // This answer shares status 503 and code room_host_unavailable with RoomHostUnavailable,
        // RoomHostNoMachineReady, RoomHostPoolDestroying and RoomHostsRefused. A caller tells them
        // apart only by detail and by whether retry_after is present, and this one sets no
        // RetryAfterSeconds.
        return new(503, "room_host_unavailable", "Room host unavailable", detail);
    }

    /// <summary>
    /// A machine pool exists but none of its machines is in rotation with a connected
    /// room host yet (contracts/presentation/machine-management.md S4). Transient; retryable.
    /// </summary>
    public static DomainException RoomHostNoMachineReady(string functionSlug, int retryAfterSeconds)
        => new(503, "room_host_unavailable", "Room host unavailable",
            $"'{functionSlug}' has a machine pool in this env, but no machine ready yet: none of its machines is in rotation with a connected room host. Machines that are booting or registering come up on their own; retry shortly.")
        { RetryAfterSeconds = retryAfterSeconds };

    /// <summary>
    /// The function's machine pool is being destroyed (contracts/presentation/machines.md S7):
    /// a new room has nowhere to start — not a throttle, not a transient condition to retry into.
    /// </summary>
    public static DomainException RoomHostPoolDestroying(string functionSlug)
        => new(503, "room_host_unavailable", "Room host unavailable",
            $"The machine pool of '{functionSlug}' in this env is being destroyed, so no new room starts on it. " +
            $"To host rooms again, {CreatePoolHint}.");

    /// <summary>
    /// Machines (machine pool or peers) exist but every connected host is already at its
    /// ceiling — asking again after a slot frees. 429 throttle class, like its
    /// per-instance sibling and project_room_cap (game-rooms/DESIGN.md §7.4).
    /// </summary>
    public static DomainException RoomHostCapacityExhausted(string functionSlug, int connectedHosts, int retryAfterSeconds)
        => new(429, "room_host_capacity_exhausted", "Room host capacity exhausted",
            $"Every connected room host of '{functionSlug}' ({connectedHosts}) is at its room ceiling; the project " +
            $"itself is below max_rooms. Retry when a room closes or after more hosts come online.")
        { RetryAfterSeconds = retryAfterSeconds };

    /// <summary>
    /// Launched, but the room never registered within the wait — infrastructure
    /// failure, retryable; retry_after carries the wait.
    /// <paramref name="byStartedProcess"/> names the failure: the launcher's process
    /// registered nothing, so its entrypoint must read VELBETEC_ROOM_NAME and
    /// VELBETEC_DEPLOYMENT_TOKEN, dial the uplink and register the room (game-rooms/DESIGN.md §7.5).
    /// </summary>
    public static DomainException RoomNotRegistered(string roomName, int waitedSeconds, bool byStartedProcess)
        => new(503, "room_unreachable", "Room unreachable",
            byStartedProcess
                ? $"The launcher started a process for '{roomName}', but that process registered no room within {waitedSeconds} s. The machines are fine; the image is not: check that its entrypoint reads VELBETEC_ROOM_NAME and VELBETEC_DEPLOYMENT_TOKEN, dials the uplink and registers the room. The launch record for this attempt reads failed with this reason."
                : $"The room host accepted the request to create '{roomName}', but registered no such room within {waitedSeconds} s; retry shortly.")
        { RetryAfterSeconds = waitedSeconds };

    /// <summary>
    /// The launcher's own process ended inside the registration wait — a sibling
    /// of <see cref="RoomNotRegistered"/>, the same 503 room_unreachable, with the exit
    /// time the launcher saw. The process's last log lines are in the game server's log stream.
    /// </summary>
    public static DomainException RoomProcessExited(string roomName, TimeSpan afterStart, int retryAfterSeconds)
        => new(503, "room_unreachable", "Room unreachable",
            $"The launcher started a process for '{roomName}', but that process exited {afterStart.TotalSeconds.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)} s " +
            "after its start, before it registered a room. The machines are fine; the image is not: the process ended on its own, and its last log lines are in the game server's log stream. The launch record for this attempt reads failed with this reason.")
        { RetryAfterSeconds = retryAfterSeconds };

    /// <summary>
    /// Room hosts were asked but none answered inside the wall-clock budget; retryable
    /// (game-rooms/DESIGN.md §7.5).
    /// </summary>
    public static DomainException RoomCreateUnanswered(string roomName, int hostsAsked, int retryAfterSeconds)
        => new(503, "room_unreachable", "Room unreachable",
            $"No connected room host answered the request to create '{roomName}' in time ({hostsAsked} asked); retry shortly.")
        { RetryAfterSeconds = retryAfterSeconds };

    /// <summary>
    /// Every room host that was asked refused to create a room for one of <paramref name="reasons"/>;
    /// retryable once one of them has capacity, and deliberately not a guess at which
    /// refusal is "the" one among several hosts.
    /// </summary>
    public static DomainException RoomHostsRefused(string functionSlug, IReadOnlyList<string> reasons, int retryAfterSeconds)
        => new(503, "room_host_unavailable", "Room host unavailable",
            $"Every connected room host of '{functionSlug}' that was asked refused to create a room " +
            $"({string.Join(", ", reasons.Distinct())}); retry shortly.")
        { RetryAfterSeconds = retryAfterSeconds };

    /// <summary>
    /// The room is closed (game-rooms/DESIGN.md §7.1), which folds to HTTP 409: the
    /// request is fine, the room is not there to serve it.
    /// </summary>
    public static DomainException RoomClosedConflict(string? reason = null)
        => new(409, "room_closed", "Conflict",
            reason is null ? "This room is closed." : $"This room is closed ({reason}).")
        { Extensions = reason is null ? null : new Dictionary<string, object?> { ["reason"] = reason } };

    /// <summary>
    /// The platform has no Cloud Run service for this function, so nothing to proxy to.
    /// <paramref name="executorRun"/> decides the detail: <c>platform-pooled</c> says it is
    /// served from the platform's machine pool; anything else says the studio runs it on its
    /// own infrastructure and it dials in. The <c>status</c> is 404 for reads and a conflict
    /// otherwise.
    /// </summary>
    public static DomainException GameServerExternal(string slug, int status = 404, string? executorRun = null)
        => new(status, "game_server_external", status == 404 ? "Game server not found" : "Conflict",
            GameServerExternalDetail(slug, executorRun));

    /// <summary>The detail of a no-upstream <c>game_server</c> function, by its declared execution.</summary>
    public static string GameServerExternalDetail(string slug, string? executorRun) => executorRun switch
    {
        "platform-pooled" => $"'{slug}' is a game_server served by the platform's machine pool — its lifecycle is the pool's image and version, and there is no Cloud Run upstream to reach.",
        _ => $"'{slug}' is a game_server declared executor_run: studio-external — the studio runs it on its own infrastructure and it dials in, so there is no Cloud Run upstream to reach.",
    };

    /// <summary>
    /// The declared execution contradicts the act. Carries the declared execution
    /// in <c>extensions.executor_run</c>.
    /// </summary>
    public static DomainException ExecutorRunConflict(string slug, string executorRun, string detail)
        => new(409, "executor_run_conflict", "Conflict",
            $"'{slug}' is declared executor_run: {executorRun}. {detail}")
        { Extensions = new Dictionary<string, object?> { ["executor_run"] = executorRun } };

    /// <summary>
    /// The function has never been successfully deployed, so the <paramref name="action"/>
    /// the caller asked for has nothing real to act on.
    /// </summary>
    public static DomainException FunctionNotDeployed(string slug, string action)
        => new(409, "function_not_deployed", "Conflict",
            $"'{slug}' has never been successfully deployed — its deploy_status is not 'deployed' and it has " +
            $"no runtime URL (no successful build, no running service), so there is nothing to {action}. " +
            $"Deploy it first with the CLI (`velbetec functions deploy`); {action} acts on a live deployment.");

    /// <summary>
    /// An environment created as a copy carries no deploy link (its data was copied, its
    /// builds were not) — deploying new code to it would create a second service, so the
    /// host refuses until the link is created.
    /// </summary>
    public static DomainException EnvNotLinked(string envName) => new(409, "env_not_linked", "Conflict",
        $"Environment '{envName}' was created as a copy and carries no deploy link. "
        + "Re-link it with \"Re-link deploys\" on the environment (Project settings → Environments) before deploying new code to it; its copied builds keep serving meanwhile. "
        + "API and MCP callers re-link with POST /projects/{project_id}/envs/{env_id}:relink or relink_env.");

    /// <summary>
    /// The message is passed through unchanged as the detail.
    /// </summary>
    public static DomainException RequiresMigration(string message) => new(409, "requires_migration", "Conflict", message);

    /// <summary>
    /// Removing an entity that still holds data. Held ones refuse with the exact
    /// recovery step named and the count visible (schemas/CONTRACT.md R H).
    ///
    /// <para>
    /// <paramref name="rowCount"/> is <c>null</c> when the count could not be read. That
    /// state is worded distinctly: "could not be counted" is not "not empty".
    /// </para>
    /// </summary>
    public static DomainException EntityNotEmpty(string entityName, long? rowCount)
    {
        // A null count means the count failed, not zero. That case says the entity is not known to
        // be empty instead of giving a figure, so a failed count never reads as "holds 0 row(s)".
        var holds = !rowCount.HasValue
            ? $"Entity '{entityName}' cannot be deleted: its rows could not be counted, so it is not known to be empty. "
            : $"Entity '{entityName}' holds {rowCount.Value} row(s) and cannot be deleted while it holds data. ";

        // row_count is always written, even as null, so a client reads an uncounted entity from
        // the value rather than from a missing key. The recovery sentence is the same for both
        // cases.
        return new DomainException(409, "entity_not_empty", "Conflict",
            holds + "Clear its records first (clearRecords, or deleteRecordsByFilter / MCP delete_records_by_filter with all: true), then delete the entity.")
        {
            Extensions = new Dictionary<string, object?>
            {
                ["entity"] = entityName,
                ["row_count"] = rowCount,
            },
        };
    }

    /// <summary>
    /// linking (players/linking/S1): the player already has an account of this provider linked;
    /// it must be unlinked before a different one is linked.
    /// </summary>
    public static DomainException ProviderAlreadyLinked(string provider)
        => new(409, "provider_already_linked", "Conflict",
            $"This player already has a '{provider}' account linked. Unlink it before linking a different one.")
        { Extensions = new Dictionary<string, object?> { ["provider"] = provider } };

    /// <summary>
    /// S4: merge is refused when <paramref name="providers"/> are bound on both sides;
    /// providers only, no identities in error details.
    /// </summary>
    public static DomainException MergeProviderConflict(IReadOnlyList<string> providers)
        => new(409, "merge_provider_conflict", "Conflict",
            "Both players are signed in with the same provider; unlink the provider on one side, then retry.")
        { Extensions = new Dictionary<string, object?> { ["providers"] = providers } };

    /// <summary>
    /// A delete this project's own records still reference (FEATURE/delete_constraints
    /// S4). Carries a machine-readable <c>references</c> array so callers branch by
    /// <c>code</c>, never by wording (S5).
    /// </summary>
    public static DomainException InUse(string message, IReadOnlyList<UsageEntryDto> references)
        => new(409, "in_use", "Conflict", message)
        {
            References = references,
        };

    /// <summary>
    /// A read asked which records hold a value for a field that is not declared
    /// <c>unique: true</c> (Schema/CONTRACT.md S R F) — the caller supplied it,
    /// so this is a 4xx of the request, never a server error and never a not_found.
    /// </summary>
    public static DomainException FieldNotUnique(string detail, string entityName, string fieldName)
        => new(400, "field_not_unique", "Field is not a natural key", detail)
        {
            Extensions = new Dictionary<string, object?>
            {
                ["entity"] = entityName,
                ["field"] = fieldName,
            },
        };

    /// <summary>
    /// A declared-unique natural key resolved to more than one record — the field's unique
    /// index is not in force on the collection. Carries the colliding ids so the caller can
    /// name the records to reconcile through :query.
    /// </summary>
    public static DomainException NaturalKeyNotUnique(
        string entityName, string fieldName, string value, IReadOnlyList<string> ids)
        => new(409, "natural_key_not_unique", "Conflict",
            $"Natural key '{fieldName}' = '{value}' resolves {ids.Count} records on entity '{entityName}', so it " +
            $"addresses none of them. The field's unique index is not in force on this collection — a schema " +
            $"reconcile has not converged. Read the rows over :query and de-duplicate them, then re-apply the " +
            $"schema.")
        {
            Extensions = new Dictionary<string, object?>
            {
                ["entity"] = entityName,
                ["field"] = fieldName,
                ["value"] = value,
                ["record_ids"] = ids,
            },
        };

    /// <summary>
    /// The bundle of a bundle apply exceeds the apply cap (schemas/CONTRACT.md R P).
    /// 413 is a clean, retry-with-fix answer — the apply is refused whole.
    /// </summary>
    public static DomainException BundleTooLarge(string detail, long limitBytes)
        => new(413, "bundle_too_large", "Deployment bundle too large", detail)
        {
            Extensions = new Dictionary<string, object?> { ["limit_bytes"] = limitBytes },
        };

    /// <summary>
    /// A file-valued field would push a record's data payload past the driver's
    /// BSON document ceiling (schemas/CONTRACT §R J8). <paramref name="sizeBytes"/> is what the
    /// writer measured; null where the figure is unknowable.
    /// </summary>
    public static DomainException RecordTooLarge(
        string detail, string entityName, string recordId, string fieldName, int? sizeBytes)
        => new(409, "record_too_large", "Record too large", detail)
        {
            Extensions = new Dictionary<string, object?>
            {
                ["entity"] = entityName,
                ["record_id"] = recordId,
                ["field"] = fieldName,
                ["size_bytes"] = sizeBytes,
                ["limit_bytes"] = 16 * 1024 * 1024,
            },
        };

    /// <summary>
    /// 412 answers an If-Match that is present but stale; PreconditionRequired (428) answers one
    /// that is missing.
    /// </summary>
    public static DomainException PreconditionFailed(string? detail = null) => new(412, "precondition_failed", "Precondition failed",
        detail ?? "If-Match did not match the current resource version");

    /// <summary>
    /// A write a versioned caller left unconditional (schemas/CONTRACT.md §R J9): the
    /// request must carry an If-Match header with the current ETag.
    /// </summary>
    public static DomainException PreconditionRequired(string? detail = null)
        => new(428, "precondition_required", "Precondition required",
            detail ?? "This request requires an If-Match header carrying the resource's current ETag");

    /// <summary>
    /// Input-quality refusal: 422 with the offending fields in <c>errors</c>.
    /// </summary>
    public static DomainException Validation(IReadOnlyDictionary<string, string[]> errors)
        => new(422, "validation_failed", "Validation failed", null, errors);

    /// <summary>
    /// An upload reservation's window expired before it was finalized.
    /// Distinct from upload_invalid (the file was wrong); retryable by reserving
    /// again (storage.md §7.3 / §8).
    /// </summary>
    public static DomainException UploadExpired(string? detail = null) => new(422, "upload_expired",
        "Upload expired", detail ?? "The upload reservation expired before it was finalized.");

    /// <summary>
    /// An uploaded file failed a cheap check at finalize — size cap or kind
    /// (storage.md §7.4.2 / §8).
    /// </summary>
    public static DomainException UploadInvalid(string detail) => new(422, "upload_invalid", "Upload invalid", detail);

    /// <summary>
    /// Carries retry_after in the body in addition to the Retry-After header.
    /// </summary>
    public static DomainException RateLimited(int retryAfterSeconds, string? detail = null) => new(429, "rate_limited", "Rate limited", detail)
    {
        RetryAfterSeconds = retryAfterSeconds,
    };

    /// <summary>
    /// Slug renaming is limited for this resource (projects/LIFECYCLE S8 / ADR-001).
    /// Retryable after <paramref name="retryAfter"/> when one is given.
    /// </summary>
    public static DomainException SlugRenameRateLimited(DateTimeOffset? retryAfter) => new(429, "slug_rename_rate_limited", "Rate limited",
        retryAfter is null ? "This resource has reached its lifetime slug-rename limit." : "The slug was renamed too recently; try again after the cooldown.")
    {
        RetryAfterSeconds = retryAfter is { } t ? (int)Math.Max(0, Math.Ceiling((t - DateTimeOffset.UtcNow).TotalSeconds)) : null,
        Extensions = retryAfter is null ? null : new Dictionary<string, object?> { ["retry_after"] = retryAfter },
    };

    /// <summary>
    /// A renamed slug's old name, requested directly — deterministic, marked reason "renamed", distinct
    /// from slug_not_found (projects/LIFECYCLE S9, ADR-001 5.x13).
    /// </summary>
    public static DomainException SlugNoLongerResolves(string oldSlug, DateTimeOffset? renamedAt) => new(404, "slug_no_longer_resolves", "Not found",
        "The requested slug was renamed and no longer resolves.")
    {
        Extensions = new Dictionary<string, object?> { ["reason"] = "renamed", ["old_slug"] = oldSlug, ["renamed_at"] = renamedAt },
    };

    /// <summary>
    /// A read the database ended at the per-request bound (<c>collection.query_timeout_ms</c>).
    /// The message carries the bound in seconds; nothing was changed, and the
    /// answer carries retry_after.
    /// </summary>
    public static DomainException QueryTimeout(string entityName, TimeSpan limit)
        => new(503, "query_timeout", "Query timed out",
            $"Reading records of entity '{entityName}' took longer than {limit.TotalSeconds:0.#} s, so the database " +
            $"ended it. Nothing was changed. Narrow the read to a filter or sort on an indexed field, or retry later.")
        { RetryAfterSeconds = 5 };

    /// <summary>
    /// Service unavailable for a reason the caller can show — e.g. a mutation waiting on an
    /// operation another client holds.
    /// </summary>
    public static DomainException Unavailable(string? detail = null) => new(503, "unavailable", "Service unavailable", detail);

    /// <summary>
    /// The platform's database did not answer in time.
    /// Carries retry_after because the caller's next move is a retry from the start, not a
    /// change of request.
    /// </summary>
    public static DomainException DatabaseUnavailable()
        => new(503, "unavailable", "Service unavailable",
            "The platform's database did not answer in time. Retry shortly; if it persists, contact support with the trace_id.")
        { RetryAfterSeconds = 1 };

    /// <summary>
    /// Cloud Run refused a settings update. Nothing was applied and the previous settings
    /// were restored, so the caller's move is a retry.
    /// </summary>
    public static DomainException CloudRunRejected(int retryAfterSeconds = 30)
        => new(503, "cloud_run_rejected", "Cloud Run rejected the update",
            "The runtime refused the settings change, so nothing was applied and the previous settings were restored. Retry shortly; if it persists, contact support with the trace_id.")
        { RetryAfterSeconds = retryAfterSeconds };

    /// <summary>
    /// Attempts to auto-generate a unique slug were exhausted — the caller should retry.
    /// </summary>
    public static DomainException SlugGenerationExhausted() => new(500, "slug_generation_exhausted",
        "Couldn't generate a unique slug", "Please retry; if it persists, contact support.");

    /// <summary>
    /// No enabled MatchmakerConfig by the asked name is linked to the function
    /// (matchmaking/ADR-001 "Byte contract"). Names nothing but what the caller
    /// must fix — never other projects' configs.
    /// </summary>
    public static DomainException MatchmakerNotFound(string? detail = null)
        => new(404, "matchmaker_not_found", "Matchmaker not found",
            detail ?? "No enabled matchmaker config by that name is linked to this function.");

    /// <summary>
    /// Matchmaker-by-function did not narrow to one: several enabled configs link the
    /// function, no name given (ADR-001 "Violation classes", 422).
    /// </summary>
    public static DomainException MatchmakerAmbiguous(string? detail = null)
        => new(422, "matchmaker_ambiguous", "Ambiguous matchmaker",
            detail ?? "Several enabled matchmaker configs link this function; pass an explicit `matchmaker` name to disambiguate.");

    /// <summary>
    /// A ticket's connect_host was not public at the boundary (matchmaking/DESIGN.md
    /// §8.1): an address the platform hands to players must route to the public
    /// internet — no loopback, link-local, RFC 1918 or carrier-grade-NAT. 422: the
    /// body's shape is valid, the destination is refused by policy.
    /// </summary>
    public static DomainException ConnectHostNotPublic(string detail)
        => new(422, "connect_host_not_public", "Connect host not public", detail);

    /// <summary>
    /// A ticket's attributes exceeded the size cap (matchmaking/DESIGN.md §8.2). 422.
    /// </summary>
    public static DomainException AttributesTooLarge(string detail)
        => new(422, "attributes_too_large", "Attributes too large", detail);

    /// <summary>
    /// The matchmaker admits by invite only (matchmaking/DESIGN.md §5.3). A server-issued
    /// ticket IS the invite. 403.
    /// </summary>
    public static DomainException MatchmakerInviteRequired(string? detail = null)
        => new(403, "matchmaker_invite_required", "Invite required",
            detail ?? "This matchmaker only admits players by invite; a server-issued ticket IS the invite (matchmaking/ADR-001 §5).");

    /// <summary>
    /// The launch caller cannot be named in the orchestrator's budget (DESIGN.md §3,
    /// ADR-004 §3): launching a game server spends the studio's quota, so someone has
    /// to own the spend — a signed-in player (pk_* plus a player session
    /// token), or a server credential (sk_*), which names itself as the studio.
    /// Without either, there is no account to charge: refuse before the spawn.
    /// </summary>
    public static DomainException LaunchCallerNotEligible(string? detail = null)
        => new(403, "launch_caller_not_eligible", "Launch caller not eligible",
            detail ?? "Launching a game server spends the studio's orchestrator budget, so it needs a caller the studio can account for: a signed-in player (pk_* plus a player session token) or a server credential (sk_*). A bare publishable key carries no such identity (game-rooms/ADR-004 §3).");

    /// <summary>
    /// The asking player fails the matchmaker's admission filter
    /// (matchmaking/DESIGN.md §5.2 / ShouldAdmitRequest). 403, never 404: the
    /// refusal is about the requester, not about the matchmaker.
    /// </summary>
    public static DomainException AdmissionRefused(string? detail = null)
        => new(403, "admission_refused", "Admission refused",
            detail ?? "This player does not satisfy the matchmaker's admission filter.");

    /// <summary>
    /// No room has the asked name — never presented, or already closed
    /// (game-rooms/DESIGN.md §4.5).
    /// </summary>
    public static DomainException RoomNotFound(string roomName)
        => new(404, "room_not_found", "Room not found",
            $"No room named '{roomName}' is registered for this function.");

    /// <summary>
    /// This 404 concerns the player's membership; the room itself may exist.
    /// </summary>
    public static DomainException ParticipantNotFound(string roomName, string playerId)
        => new(404, "participant_not_found", "Participant not found",
            $"Player '{playerId}' is not in room '{roomName}'.");

    /// <summary>
    /// This is 409, not 404 or 403: the room exists and the request is valid, but the removal bars
    /// this player for the room's lifetime.
    /// </summary>
    public static DomainException RemovedFromRoom(string roomName)
        => new(409, "removed_from_room", "Conflict",
            $"An operator removed this player from room '{roomName}'; the player cannot rejoin it while the room lives.");

    /// <summary>
    /// This is distinct from room_not_found: the function has no room configuration at all, rather
    /// than a single room being missing.
    /// </summary>
    public static DomainException RoomTypeNotFound(string functionSlug)
        => new(404, "room_type_not_found", "Room type not found",
            $"'{functionSlug}' has no room configuration -- an operator must create one before this function is a room type.");

    /// <summary>
    /// Seats count players plus active reservations, so a room can be full before its last reserved
    /// player arrives.
    /// </summary>
    public static DomainException RoomFull(string roomName)
        => new(409, "room_full", "Room full",
            $"Room '{roomName}' has no free seat (players + active reservations >= capacity).");

    /// <summary>
    /// A given detail replaces the default sentence. The 403 marks the refusal as the room's answer
    /// to this ticket.
    /// </summary>
    public static DomainException RoomRefused(string roomName, string? detail = null)
        => new(403, "room_refused", "Room refused",
            detail ?? $"'{roomName}' refused this ticket.");
}
