using System.Text.Json;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// The team-player gateway's two admission seams (DESIGN.md §16.2): <see cref="OfferTicketAsync"/>
/// drives one instance's military-shell admission actuator to offer (or colocate +
/// withhold — <c>RoomJoinInfo.params</c>, delivered later as a push, is
/// platform-mirrored alongside
/// <c>instance_token</c>), and <see cref="DeclaresAdmissionPush"/> is the discoverable capability check before that
/// offer. Process-local on the owning gateway by default; the optional federated overlay (DESIGN.md §16.13) is the
/// cross-gateway fabric.
/// </summary>
public interface IRoomAdmissionGateway
{
    /// <summary>
    /// True when an instance's discovery entry declares the shell-polled admission-push
    /// capability. Automatic CreateReservation offers use this instead of requiring every host to activate
    /// the older gateway-backchannel ticket capability.
    /// </summary>
    bool DeclaresAdmissionPush(string projectId, string env, string functionSlug, string instanceId);

    /// <summary>
    /// Two separate durations: expiresIn is the reservation lifetime handed to the instance, and
    /// waitTimeout bounds how long this call waits for its answer. Keeping waitTimeout below
    /// expiresIn avoids an accept arriving for a reservation that has already lapsed. Check
    /// DeclaresAdmissionPush for the same project, env, slug and instance first, as the summary
    /// describes it as the capability check before the offer. paramsJson is optional.
    /// </summary>
    Task<TicketOfferResult> OfferTicketAsync(
        string projectId, string env, string functionSlug, string instanceId,
        string reservationToken, string roomName, string playerId, TimeSpan expiresIn, string? paramsJson, TimeSpan waitTimeout, CancellationToken ct);
}

/// <summary>
/// Process-local admission backchannel over a connected game-server instance's exchange-token
/// websocket (DESIGN.md §16.13). The local shard is fenced by process identity + mutex; the
/// federated overlay uses its own owner fence, then both converge on the instance's
/// app-level <c>admission_offer_request</c> ADD command to its shell, which answers
/// <c>admission_position_assigned</c> (= accepted) or <c>admission_position_refused</c>
/// (DESIGN.md §16.6.2). A missing process / closed socket / timeout are distinct,
/// deterministic outcomes — never fabricated capacity accounting.
/// </summary>
public interface IRoomOperatorGateway
{
    /// <summary>
    /// SUPERVISOR channel — DESIGN.md §16.6.5. Asks THE connected instance (explicit id
    /// only — never function-slug-scoped) to remove one participant through the same key-
    /// controlled path the
    /// process-local primitive uses. The instance acks only after its shell accepted the
    /// participant-removal command AND the still-
    /// known room's participant set reflects the player. Process-local delivery, no
    /// cross-gateway relay.
    /// </summary>
    Task<RoomServerAck> RemoveParticipantAsync(RoomScope scope, string instanceId, string roomName, string playerId, TimeSpan waitTimeout, CancellationToken ct);

    /// <summary>
    /// SUPERVISOR channel — DESIGN.md §16.6.5. Asks THE connected instance (explicit id
    /// only) to close one still-known room exactly as that room-server's own exit watcher does; same
    /// frozen bounded ack wire
    /// as <see cref="RemoveParticipantAsync"/>. Process-local delivery, no cross-gateway relay.
    /// </summary>
    Task<RoomServerAck> CloseRoomAsync(RoomScope scope, string instanceId, string roomName, TimeSpan waitTimeout, CancellationToken ct);
}
