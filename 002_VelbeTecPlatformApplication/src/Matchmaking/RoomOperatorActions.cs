using System.Security.Cryptography;
using System.Text.Json;
using VelbeTec.Platform.Application.AuditLog;
using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Projects;
using VelbeTec.Platform.Domain.Common;
using VelbeTec.Platform.Domain.Organization;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>The close verb's result: the player count at close and the server's wire ack
/// (<c>ok</c> / <c>unreachable</c> / <c>not_supported</c>), as the audit Detail and the view model carry it.</summary>
public sealed record OperatorRoomCloseResult(int Players, string Server);

/// <summary>
/// The shipped implementation of <c>IRoomOperatorActions</c>, in a fixed order: perform the verb,
/// relay to the live server, record one <c>AuditEvent</c>. The audit write sits LAST: a failed verb
/// records nothing, so /operations reads as the tenant's real history.
/// <para/>
/// The server leg is SYNCHRONOUS WITH A BOUNDED TIMEOUT and goes through the
/// <see cref="IRoomOperatorGateway"/>. A room with no live instance, or a service with no gateway,
/// answers <c>not_supported</c>; the gateway reports the server's own ack otherwise. The platform
/// verb gets its clear typed outcome either way.
/// </summary>
public sealed class RoomOperatorActionsService : IRoomOperatorActions
{
    /// <summary>Matches <see cref="AuditEventKind.RoomParticipantRemoved"/>'s name.</summary>
    public const string ParticipantRemovedAction = "room.participant_removed";

    /// <summary>Matches <see cref="AuditEventKind.RoomClosedByOperator"/>'s name.</summary>
    public const string RoomClosedAction = "room.closed_by_operator";

    private readonly IRoomRegistry _rooms;
    private readonly IRoomParticipantStore _participants;
    private readonly IMatchmakingService _roomLifecycle;

    // The server leg goes through the operator gateway, bounded by the ack timeout.
    private readonly IRoomOperatorGateway? _gateway;
    /// <summary>
    /// Passed to every gateway call, so this bounds how long either verb waits for the server's
    /// ack.
    /// </summary>
    private readonly TimeSpan _serverAckTimeout;
    /// <summary>
    /// Optional: with no store, AuditAsync returns at once and both verbs still run and return
    /// their results.
    /// </summary>
    private readonly IAuditEventStore? _auditEvents;
    private readonly IProjectReader? _projectReader;
    /// <summary>
    /// One clock feeds both the removal timestamp and the audit At, so tests can pin both.
    /// </summary>
    private readonly Func<DateTimeOffset> _now;

    public RoomOperatorActionsService(
        IRoomRegistry rooms, IRoomParticipantStore participants, IMatchmakingService roomLifecycle,
        IRoomOperatorGateway? gateway,
        TimeSpan serverAckTimeout,
        IAuditEventStore? auditEvents = null, IProjectReader? projectReader = null,
        Func<DateTimeOffset>? now = null)
    {
        _rooms = rooms;
        _participants = participants;
        _roomLifecycle = roomLifecycle;
        _gateway = gateway;
        _serverAckTimeout = serverAckTimeout;
        _auditEvents = auditEvents;
        _projectReader = projectReader;
        _now = now ?? (() => DateTimeOffset.UtcNow);
    }

    public async Task<ParticipantRemovalResult> RemoveParticipantAsync(
        RoomScope scope, string roomName, string playerId, OperatorRef actor, CancellationToken ct)
    {
        // 1) TENANT VERB FIRST: an unknown room / never-in-room player is a typed refusal and leaves
        //    no audit row behind.
        var room = await _rooms.GetAsync(scope, roomName, ct)
            ?? throw DomainException.RoomNotFound(roomName);
        // A false return, meaning the player was not in the room, throws before any server call or
        // audit row.
        if (!await _participants.RemoveByOperatorAsync(scope, roomName, playerId, _now(), ct))
            throw DomainException.ParticipantNotFound(roomName, playerId);

        // 2) THEN the server leg (synchronous, bounded).
        var ack = room.InstanceId is null || _gateway is null
            ? RoomServerAck.NotSupported
            : await _gateway.RemoveParticipantAsync(
                scope, room.InstanceId, roomName, playerId, _serverAckTimeout, ct);
        // The same wire string goes into the audit Detail and the returned result, so the two
        // always agree.
        var server = RoomServerAckWire.ToWire(ack);

        // 3) THEN the audit, last. No value_hash: an operator action has no invocation to bind to it.
        await AuditAsync(scope, ParticipantRemovedAction, playerId, actor, new
        {
            function = scope.FunctionSlug,
            room = roomName,
            player_id = playerId,
            server,
            by = actor.Email,
        }, ct);
        return new ParticipantRemovalResult(server);
    }

    public async Task<OperatorRoomCloseResult> CloseRoomAsync(
        RoomScope scope, string roomName, OperatorRef actor, CancellationToken ct)
    {
        // 1) TENANT VERB FIRST: an unknown room is a typed refusal; otherwise count the players,
        //    then close the registry entry.
        var room = await _rooms.GetAsync(scope, roomName, ct)
            ?? throw DomainException.RoomNotFound(roomName);
        // Counted before the registry close, so the figure is the roster as it stood when the room
        // was closed.
        var players = (await _participants.ListForRoomAsync(scope, roomName, ct)).Count;
        // Nothing below undoes this close. A non-Ok ack, including not_supported when there is no
        // instance or gateway, only adds the Closing hold.
        await _roomLifecycle.CloseRoomAsync(scope, roomName, ct);

        // 2) THEN the server fan-out (synchronous, bounded) — through the gateway.
        var ack = room.InstanceId is null || _gateway is null
            ? RoomServerAck.NotSupported
            : await _gateway.CloseRoomAsync(scope, room.InstanceId, roomName, _serverAckTimeout, ct);

        // An unverified close — the server did not acknowledge it — keeps the Closing entry held
        // while the server still heartbeats it.
        if (ack != RoomServerAck.Confirmed)
            await _rooms.HoldClosingWhileHeartbeatingAsync(scope, roomName, ct);

        var server = RoomServerAckWire.ToWire(ack);

        // 3) THEN the audit, last.
        await AuditAsync(scope, RoomClosedAction, roomName, actor, new
        {
            function = scope.FunctionSlug,
            room = roomName,
            players,
            server,
            by = actor.Email,
        }, ct);
        return new OperatorRoomCloseResult(players, server);
    }

    private async Task AuditAsync(
        RoomScope scope, string action, string? target, OperatorRef actor, object detail, CancellationToken ct)
    {
        // No audit store means no record. The verb has already taken effect and is not refused.
        if (_auditEvents is null) return;
        // OrgId falls back to "org_unknown" when there is no project reader or the lookup yields
        // null.
        await _auditEvents.AddAsync(new AuditEvent
        {
            Id = Ids.New("audit"),
            OrgId = _projectReader?.FindOrgId(scope.ProjectId) ?? "org_unknown",
            UserId = actor.Id,
            UserName = actor.Name,
            Action = action,
            Target = target,
            Detail = JsonSerializer.Serialize(detail),
            At = _now().UtcDateTime,
            Context = new AuditContext { ProjectId = scope.ProjectId, Module = "game_rooms", Env = scope.Env },
        }, ct);
    }
}
