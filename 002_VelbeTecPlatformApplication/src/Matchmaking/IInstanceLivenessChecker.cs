using System.Text.Json;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Plain string constants rather than an enum. The text itself is the value, so editing it changes
/// every comparison against stored or sent kinds.
/// </summary>
public static class ConnectedInstanceKinds
{
    public const string Server = "server";
    public const string Launcher = "launcher";
}

/// <summary>
/// The local, gateway-handoff half of the instance reservation (DESIGN.md §16.2): tells whether
/// a <c>(projectId, env, functionSlug, instanceId)</c> refers to a currently-known matchmaking
/// instance.
/// </summary>
/// <remarks>
/// Source contract: the <c>scope</c> part is the *deployed* slug (the same one that keys
/// <c>generation-room-counts</c> and the canary/production routing buckets). The gateway that
/// handed you the request, however, scopes participant load by the *base* (undeployed) slug. So
/// the projected identity MUST resolve back to the deployed <c>function_slug</c> — the one that
/// surfaces in the matchmaking haystack and that <see cref="IRoomAdmissionGateway"/> drives — and
/// rows that don't resolve to a real function are exactly what this check must reject (a
/// never-deployed, a stale, or a name-renamed function).
/// </remarks>
public interface IInstanceLivenessChecker
{
    /// <returns><c>true</c> when the identity refers to a currently-known instance.</returns>
    bool IsLive(string projectId, string env, string functionSlug, string instanceId);
}

/// <summary>
/// <b>Defect A — fail-closed pool-generation reservation handoff.</b> The supervisor turns a
/// <c>CreateReservation</c> request into a <see cref="Deployment"/>, whose eventual instance
/// ACK <c>existed=false</c> would lead the provider down the "unknown room, so invent
/// eligibility" path and authorize a meta-only <c>CreateRoom</c> — a slug/env mismatch or
/// stale ACK would fail OPEN. This gate is asked by the launch pipeline whether a live
/// deployment IS the producer of a given player's reservation, and that answer is a hard AND
/// the OR of everything else.
/// </summary>
public interface IInMatchParticipationGate
{
    /// <summary>
    /// True only when there is a non-Failed/non-Dead [or Registered → expected ACK]
    /// deployment whose scope, env, function slug, and room name all match, AND its
    /// <see cref="Deployment.RequestedByPlayerId"/> is <paramref name="playerId"/>.
    /// </summary>
    Task<bool> IsInLiveRoomAsync(RoomScope scope, string playerId, string connectionId, CancellationToken ct);
}

/// <summary>
/// A captured room launch that is ACTIVE but not yet final-ACKed — the reserve-ahead pool
/// accounts for it so the leader's inter-tick <c>max</c>-invariant does not reap a room
/// that is mid-ACK, while its terminal <see cref="OrchestratorLaunchResultKind.LaunchTimeout"/>
/// tick still removes it.
/// </summary>
public interface ILaunchReservationStore
{
    /// <summary>
    /// The caller supplies both now and ttl, so the lease is expected to lapse around now + ttl on
    /// the caller's clock. Example: now T, ttl 30 s gives a lease past due after T+30 s.
    /// RemoveExpiredAsync later judges it with its own now.
    /// </summary>
    Task<LaunchReservationTake> TryReserveAsync(RoomScope scope, LaunchOrigin origin, string? requestedByPlayerId, DateTimeOffset now, TimeSpan ttl, CancellationToken ct);
    /// <summary>
    /// Keyed by scope alone. The nullable result tells the caller whether anything was actually
    /// held and released.
    /// </summary>
    Task<LaunchReservation?> ReleaseAsync(RoomScope scope, CancellationToken ct);
    /// <summary>Purges live-claim rows whose lease model has lapsed.</summary>
    Task<IReadOnlyList<ExpiredLaunchReservation>> RemoveExpiredAsync(DateTimeOffset now, CancellationToken ct);
}
