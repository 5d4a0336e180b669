#region


#endregion

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
///     The partition a room operation runs in: the project, the environment and the function
///     slug (null for the project's shared scope).
/// </summary>
/// <param name="ProjectId">The project slug.</param>
/// <param name="Env">The environment name.</param>
/// <param name="FunctionSlug">The function slug, or null for the shared scope.</param>
public readonly record struct RoomScope(
    string ProjectId,
    string Env,
    string? FunctionSlug);

/// <summary>
///     One live room row, scoped to a project, environment and function.
/// </summary>
public sealed class RoomEntry
{
    /// <summary>
    /// Scope is rebuilt from the three init-only fields on every read, so it always matches them.
    /// RoomScope is a record struct, so scopes compare by value, and a null FunctionSlug (the
    /// shared scope) counts as a distinct value.
    /// </summary>
    public RoomScope Scope => new(this.ProjectId, this.Env, this.FunctionSlug);

    /// <summary>
    /// The null! initializer only silences nullable warnings. Callers must set ProjectId, Env and
    /// RoomName in the object initializer, or they stay null at runtime.
    /// </summary>
    public string ProjectId { get; init; } = null!;

    public string Env { get; init; } = null!;

    public string? FunctionSlug { get; init; }

    public string RoomName { get; init; } = null!;

    /// <summary>The last-reported roster size.</summary>
    public int Players { get; set; }

    /// <summary>The function's capacity at creation.</summary>
    public int Capacity { get; set; }

    /// <summary>The last keepalive instant.</summary>
    public DateTimeOffset LastHeartbeat { get; set; }

    /// <summary>
    /// A row built without setting Open counts as open.
    /// </summary>
    public bool Open { get; set; } = true;

    /// <summary>Whether the room has been closed.</summary>
    public bool Closing { get; set; }

    /// <summary>The close instant; null on non-closing rows.</summary>
    public DateTimeOffset? ClosedAt { get; set; }

    /// <summary>Whether the room is held closing while it keeps heartbeating.</summary>
    public bool HeldClosingWhileHeartbeating { get; set; }

    /// <summary>The instant the row was registered by the first server beat; null until then.</summary>
    public DateTimeOffset? RegisteredAt { get; set; }

    /// <summary>The developer's room-state word; null when never written.</summary>
    public string? State { get; set; }

    /// <summary>The room-level attribute blob as JSON.</summary>
    public string? AttributesJson { get; set; }

    /// <summary>The connection payload as JSON.</summary>
    public string? ConnectJson { get; set; }

    /// <summary>The peer payload as JSON; null when the room has never announced one.</summary>
    public string? PeerJson { get; set; }

    /// <summary>The requested machine id of the room.</summary>
    public string? MachineId { get; set; }

    /// <summary>The player id the room was requested by.</summary>
    public string? RequestedByPlayerId { get; set; }

    /// <summary>The idle clock; null while the room holds a roster.</summary>
    public DateTimeOffset? EmptySince { get; set; }

    /// <summary>The serving region reported for the room.</summary>
    public string? Region { get; set; }

    /// <summary>The instance id reported for the room.</summary>
    public string? InstanceId { get; set; }

    /// <summary>The admission push flag.</summary>
    public bool AdmissionPush { get; set; }

    /// <summary>The consecutive roster-mismatch counter.</summary>
    public int RosterMismatchStreak { get; set; }

    /// <summary>The presence-divergence mark.</summary>
    public bool PresenceDivergence { get; set; }
}

/// <summary>
///     One open reservation.
/// </summary>
public sealed class ReservationEntry
{
    /// <summary>
    /// Token, scope, player and expiry are init-only, so they never change after creation. Only the
    /// state fields below are mutable.
    /// </summary>
    public string Token { get; init; } = null!;

    public string ProjectId { get; init; } = null!;

    public string Env { get; init; } = null!;

    public string? FunctionSlug { get; init; }

    /// <summary>
    /// A reservation may carry no room name.
    /// </summary>
    public string? RoomName { get; init; }

    public string PlayerId { get; init; } = null!;

    /// <summary>
    /// ExpiresAt cannot be moved later on an existing entry, so a longer hold needs a new entry.
    /// </summary>
    public DateTimeOffset ExpiresAt { get; init; }

    /// <summary>
    /// Every reservation starts in the "issued" state.
    /// </summary>
    public string State { get; set; } = "issued";

    public bool Consumed { get; set; }

    public bool Voided { get; set; }

    public string? VoidReason { get; set; }

    public bool ByName { get; init; }

    public string? ParamsJson { get; set; }
}

/// <summary>The per-(function, player) room preference.</summary>
public sealed class PlayerRoomAffinity
{
    public string ProjectId { get; init; } = null!;

    public string Env { get; init; } = null!;

    public string? FunctionSlug { get; init; }

    public string PlayerId { get; init; } = null!;

    /// <summary>
    /// RoomName is nullable and settable, so a preference can be cleared while the row stays.
    /// </summary>
    public string? RoomName { get; set; }

    public DateTimeOffset UpdatedAt { get; set; }
}

/// <summary>One roster seat.</summary>
public sealed class RoomParticipant
{
    /// <summary>
    /// Built the same way as RoomEntry.Scope, so a seat and its room yield equal scopes when their
    /// fields match.
    /// </summary>
    public RoomScope Scope => new(this.ProjectId, this.Env, this.FunctionSlug);

    public string ProjectId { get; init; } = null!;

    public string Env { get; init; } = null!;

    public string? FunctionSlug { get; init; }

    public string RoomName { get; init; } = null!;

    public string PlayerId { get; init; } = null!;

    public DateTimeOffset AdmittedAt { get; set; }

    public string? ConnectionId { get; set; }

    public DateTimeOffset? PresenceReportedAt { get; set; }
}

/// <summary>
///     One roster member: the player id and the last connection id recorded for it.
/// </summary>
/// <param name="PlayerId">The player's id.</param>
/// <param name="ConnectionId">The last connection id the row recorded, null = never.</param>
public sealed record RosterMember(
    string PlayerId,
    string? ConnectionId);

/// <summary>The result of removing a participant.</summary>
/// <param name="Server">
///     The server key recorded for the room.
/// </param>
public sealed record ParticipantRemovalResult(
    string Server);
