using System;
using System.Text.Json.Serialization;
using VelbeTec.Platform.Domain.Matchmaking;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// One row a <see cref="IRoomRegistry.GetExpiredAsync"/> pass removed. The
/// snapshot is taken from the row just before its <c>matchmaking_rooms</c> CASCADE
/// reaped the dependent <c>matchmaking_reservations</c> /
/// <c>matchmaking_members</c> (TECHNICAL_DESIGN §3.1) — so the player put in a
/// room that crashed without a <c>matchmaking/retire</c> can be named to its
/// listeners after the DELETE (§5.3). <paramref name="WasClosing"/> decides the
/// retire-style destructive signal (<c>Fulfilled</c>) vs recoverable
/// <c>Invalidated</c>.
/// </summary>
public sealed record RemovedRoom(
    RoomScope Scope,
    string RoomName,
    DateTimeOffset LastHeartbeat,
    bool WasClosing,
    string? InstanceId = null,
    string? MachineId = null);

/// <summary>Outcome of <see cref="IRoomRegistry.UpsertAsync"/>.</summary>
/// <param name="Created">True when a fresh room was inserted (new state);
/// false when an existing row was updated (heartbeat / reopen). On an update,
/// <paramref name="PreviousOpen"/> carries the row's PRIOR open flag so the
/// handler can derive its minter's capacity-gate reason: previously closed
/// (or not open-above-zero) → <c>Opened</c>; previously open → <c>Heartbeat</c>
/// (TECHNICAL_DESIGN §2.3 / §5.4).</param>
/// <param name="PreviousOpen">The row's open flag BEFORE the
/// upsert; null when <paramref name="Created"/> (no prior row).</param>
public sealed record RoomUpsertResult(bool Created, bool? PreviousOpen)
{
    /// <summary>True when a fresh (inserted) room was written — the natural
    /// boolean reading of the upsert.</summary>
    public static implicit operator bool(RoomUpsertResult result) => result.Created;
}

/// <summary>
/// Per-connection matchmaking tunables, resolved once at Initialize (mirrors
/// how <c>AdminRateConfig</c> / <c>JwtConfig</c> are threaded — no per-request
/// os.getenv needed beyond this snapshot).
/// </summary>
/// <param name="Capacity">PlayerPool slots one room hosts.</param>
/// <param name="ReservationTtl">How long a handed-out ticket is valid.</param>
/// <param name="MaxRooms">Optional leak backstop: max concurrent open rooms for
/// the client-type slice; null = unbounded (dev default).</param>
/// <param name="RoomLifetimeSeconds">
/// Absolute age cap for a room ("1 hour max" in the ClaudeIdeasCheck.md
/// "Abandoned Rooms" lifecycle contract): a room is reaped once it has lived
/// this long, even if it still heartbeats and holds players. Null = disabled.
/// See <see cref="Infrastructure.PostgreSQL.MatchmakingSafetyTimers"/>.
/// </param>
/// <param name="RoomIdleTimeoutSeconds">
/// Idle reaper timeout: a room with NO player-presence activity (member join /
/// leave / reconnect — see <see cref="IRoomRegistry.TouchMembershipAsync"/>) for
/// this long is reaped, whether or not it heartbeats. Null = disabled. Paired
/// with the per-connection noloss prewarmed-account population target
/// (<c>NakamaPoolInit::maintainNoLossAccounts</c>).
/// </param>
/// <param name="HostingMode">
/// The <c>VELBETEC_HOSTING_MODE</c> the connection booted under — the
/// single-sourced value the matchmaking prewarm (<c>NakamaPoolInit</c>) now
/// reads instead of re-running an <c>os.getenv</c>, so the prewarm and the
/// matchmaking Application layer agree by construction. <c>"singleplayer"</c>
/// enables both the named singleplayer room AND the noloss prewarm reconcile
/// (single-player deliberately keeps the noloss reserve); the permanent noloss
/// cloud defaults to NO reserve accounts — the account-reserve design is
/// single-player-specific (see <see cref="NamedRoom.Name"/>). Null = unspecified
/// (no reserve-population enforcement by the idle reaper).
/// </param>
public sealed record MatchmakingConfig(
    int Capacity,
    TimeSpan ReservationTtl,
    int? MaxRooms = null,
    int? RoomLifetimeSeconds = null,
    int? RoomIdleTimeoutSeconds = null,
    string? HostingMode = null);

/// <summary>
/// One room-type link entry the matchmaking room type serves in
/// <c>NakamaPoolInit::MatchmakingRoomTypeFlag</c> (<c>IMatchmakingOperatorApi</c>
/// — the operator-gated mutation port, deliberately NOT the Platform-class
/// <c>IMatchmakingApi</c>). <see cref="FunctionSlug"/> is the linked room type's
/// divergence identity ("" = the default divergence), parsed by the loader
/// (<c>NakamaPoolInit::parseDivergenceSlug</c>).
/// </summary>
public sealed record MatchmakerRoomTypeLinkDto(
    [property: JsonPropertyName("function_slug")] string FunctionSlug);

/// <summary>
/// Result of <c>IMatchmakingOperatorApi::LinkRoomTypeAsync</c>
/// (<c>POST /v1/matchmaking/admin/link-room-type</c>): links a live and unexpired
/// room to one room type — an absent slug (no <c>|</c>) is the default-divergence
/// type; a second room linking the SAME slug is rejected as double-link.
/// </summary>
public sealed record MatchmakerRoomTypeLinkResponseDto(
    [property: JsonPropertyName("function_slug")] string FunctionSlug,
    [property: JsonPropertyName("eligible")] bool Eligible);
