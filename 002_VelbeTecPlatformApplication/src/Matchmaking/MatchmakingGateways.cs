using System.Text.Json;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// The seam to the outside world's per-node registry (feature 2d's lease manager). Kept in the
/// Application layer so the Application can call alive checks WITHOUT a reference to the Api
/// project — the concrete gateway is registered at the composition root (<c>Platform.Api</c>).
/// </summary>
public interface IRoomCreationGateway
{
    /// <summary>
    /// Live instances of <paramref name="functionSlug"/> that advertise room-create
    /// (capability matchmaking + a cluster address), in roughly registered order. Empty
    /// when none — the game then falls through to the next tier.
    /// </summary>
    IReadOnlyList<string> ListRoomCreateCapableInstanceIds(string projectId, string env, string functionSlug);

    /// <summary>
    /// Optional capability probe: does the live node for <paramref name="instanceId"/>
    /// DECLARE process-launch support (its lease requests carry a non-empty process key)?
    /// DEFAULTS to false, and every decider treats a declined/not-yet-probed node as incapable:
    /// gating the process-launch path on this — and only on a confirmed service-led verifier
    /// answer — is what keeps a legacy peer's in-band client-nonce registration failing EXACTLY
    /// as before (a teardown-on-failure executable launch cannot quiesce it).
    /// </summary>
    bool DeclaresProcessLaunch(string projectId, string env, string functionSlug, string instanceId) => false;

    /// <summary>
    /// Arranges a live node to create a game server for the matchmaking request
    /// <paramref name="key"/> and open a named room, then waits up to
    /// <paramref name="waitTimeout"/> for that node's capacity report at the next
    /// control boundary. Single-flight coordination (coalesce by key, leader's request
    /// + followers' wait, retry across instances) lives in the decider, not here.
    /// </summary>
    Task<RoomCreateRequestResult> RequestRoomCreateAsync(string projectId, string env, string functionSlug,
        string instanceId, string roomName, JsonElement? attributes, TimeSpan waitTimeout, CancellationToken ct);

    /// <summary>
    /// As above, but when <paramref name="launch"/> is non-null the node is asked to LAUNCH THE
    /// SERVICER EXECUTABLE ITSELF for that room (game's request carries
    /// <c>{"process": {projectId, env, startKey}}</c>) and register with the minted verifier — no
    /// out-of-band spawn authority. The default ignores the launch and delegates to the
    /// instance-targeted form (today's behavior for nodes that predate process launch).
    /// </summary>
    Task<RoomCreateRequestResult> RequestRoomCreateAsync(string projectId, string env, string functionSlug,
        string instanceId, string roomName, JsonElement? attributes, RoomLaunchCredential? launch, TimeSpan waitTimeout, CancellationToken ct)
        => RequestRoomCreateAsync(projectId, env, functionSlug, instanceId, roomName, attributes, waitTimeout, ct);
}

/// <summary>
/// The transport outcome of ONE directed room-create request (wait-for-capacity).
/// Exposed at the module surface (AppModule.RequestRoomCreateAsync) so the game eval
/// server can map it to a 503 retry reason — intentionally a NARROWER set than the inter-node
/// wire's mbx.request statuses, which also carry through-transport infra reasons
/// (ack_timeout, response_timeout, target_in_error) that have no module-level meaning.
/// </summary>
public enum RoomCreateRequestOutcome { Ok, Timeout, Unreachable, Error }

/// <summary>Result of one room-create request: the outcome plus an optional reason/detail.</summary>
public sealed record RoomCreateRequestResult(
    RoomCreateRequestOutcome Outcome,
    string? Reason = null,
    string? Detail = null)
{
    /// <summary>Node unreachable / its directed mailbox path failed — try another instance.</summary>
    public static readonly RoomCreateRequestResult Unreachable = new(RoomCreateRequestOutcome.Unreachable);
    /// <summary>
    /// Shared instance for an outcome with no reason or detail. Record equality is by value, so a
    /// freshly built Ok compares equal to it.
    /// </summary>
    public static readonly RoomCreateRequestResult Ok = new(RoomCreateRequestOutcome.Ok);
}

/// <summary>
/// ONE place mapping the tri-state <see cref="RoomServerAck"/> to its wire string (was hardcoded in two Api stores).
/// </summary>
public static class RoomServerAckWire
{
    /// <summary>
    /// These strings are the wire values every caller writes through ToWire; changing one changes
    /// what is persisted or sent, not just a label.
    /// </summary>
    public const string Confirmed = "confirmed";
    public const string NotSupported = "not_supported";
    public const string NoResponse = "no_response";

    /// <summary>
    /// Any value other than Confirmed or NotSupported maps to no_response. That includes a number
    /// cast to the enum that names no member, so the mapping never throws.
    /// </summary>
    public static string ToWire(RoomServerAck ack) => ack switch
    {
        RoomServerAck.Confirmed => Confirmed,
        RoomServerAck.NotSupported => NotSupported,
        _ => NoResponse,
    };
}
