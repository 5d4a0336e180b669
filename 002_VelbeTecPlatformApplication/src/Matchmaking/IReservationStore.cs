namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// In-process store for reservation intents (DESIGN.md §16.2 / §16.3 / §16.1): the
/// platform-owned, single-use, <b>deployment-pinned</b> record that lets the gateway admit a
/// searching player (<c>POST /admission/create</c>) or gate a playing player's websocket JOIN
/// (<c>POST /room/join-target</c>) before naming a target. Strictly additive — any unknown /
/// expired / wrong-room / wrong-player token is a clean <i>unreserved</i>, never an error.
/// Process-local on purpose (serves game servers over non-blocking HTTP, no third control channel).
/// </summary>
/// <remarks>
/// The database-collation name-canonical rule is honored on the issue path — a spurious token means one
/// wasted intent at worst, but a <em>collation-variant</em> pair must never admit the same ticket under two
/// distinct Unicode identities. The cited database-collation specification for the canonicalization
/// contract is <c>database_guide.md</c> § "Shared name canonicalization" (the dependency-neutral collator
/// seam).
/// </remarks>
public interface IReservationStore
{
    /// <summary>
    /// The caller supplies now and ttl, so expiry is now + ttl on the caller's clock. Example:
    /// issued at T with a 30 s ttl, the row counts as expired in reads made after T+30 s.
    /// </summary>
    Task<ReservationEntry> IssueAsync(RoomScope scope, string roomName, string playerId, TimeSpan ttl, DateTimeOffset now, CancellationToken ct);
    Task<ReservationEntry> IssueOrGetActiveAsync(RoomScope scope, string roomName, string playerId, TimeSpan ttl, DateTimeOffset now, CancellationToken ct);
    /// <summary>
    /// Offered forms create rows in OfferedPendingDelivery. Those rows reach Issued only through
    /// MarkIssuedAsync, and DeleteOfferAsync can remove them only while still offered. paramsJson
    /// follows the token with a null default.
    /// </summary>
    Task<ReservationEntry> IssueOfferedAsync(RoomScope scope, string roomName, string playerId, TimeSpan ttl, DateTimeOffset now, CancellationToken ct, string? paramsJson = null);
    Task<ReservationEntry> IssueOfferedOrGetActiveAsync(RoomScope scope, string roomName, string playerId, TimeSpan ttl, DateTimeOffset now, CancellationToken ct, string? paramsJson = null);
    /// <summary>
    /// Flip an <see cref="ReservationStatus.OfferedPendingDelivery"/> row to
    /// <see cref="ReservationStatus.Issued"/> (the reconnect path). Clean <c>UNKNOWN</c> on a
    /// denied/expired/unowned pair and on any row that is not still offered.
    /// </summary>
    Task<ReservationEntry> MarkIssuedAsync(RoomScope scope, string token, DateTimeOffset now, CancellationToken ct);
    /// <summary>
    /// Pre-delivery envelope-too-large void — the ONLY closed-offer delete. Deletes ONLY while
    /// the row is still <see cref="ReservationStatus.OfferedPendingDelivery"/>; true iff deleted.
    /// </summary>
    Task<bool> DeleteOfferAsync(RoomScope scope, string token, DateTimeOffset now, CancellationToken ct);
    /// <summary>
    /// The reason is optional. Per the class summary, an unknown, expired, wrong-room or
    /// wrong-player token yields an unreserved result rather than an exception.
    /// </summary>
    Task<ReservationEntry> ReleaseAsync(RoomScope scope, string token, string? reason, DateTimeOffset now, CancellationToken ct);

    /// <summary>
    /// Every <em>non-expired</em> non-terminal <see cref="ReservationStatus.Issued"/> or
    /// <see cref="ReservationStatus.OfferedPendingDelivery"/> reservation for
    /// <paramref name="roomName"/> in <paramref name="scope"/> (both arms shell-deliverable — an
    /// offer's <c>params</c> ride
    /// the <c>matchmake_reservation</c> group, so the reconnect/handoff/scope-cleanup
    /// void covers them identically). TTL-EXPIRED rows are EXCLUDED on read: the void's
    /// callers are the moments the room ENDS or its seat is RELEASED, and a late close/drain
    /// must NEVER revoke or notify a seat for a reservation past its wire TTL. Consumed,
    /// Expired and Released are excluded. (Those controlled async boundaries are not durable
    /// producer cancellation and cannot run microseconds before process crash.) The gateway sweep
    /// purges the TTL-expired rows this no longer counts; entries are ephemeral by design (DESIGN.md
    /// §16.12 keeps reservation state in player shells, never a platform durability claim).
    /// </summary>
    Task<IReadOnlyList<ReservationEntry>> ListOfferedForRoomAsync(RoomScope scope, string roomName, CancellationToken ct);

    /// <summary>
    /// Tokens are single-use per the class summary, so a second consume of the same token must not
    /// succeed. playerId and expectedRoomName are optional extra checks; pass them whenever the
    /// caller knows the player or room.
    /// </summary>
    Task<ReservationEntry> TryConsumeAsync(RoomScope scope, string token, string? playerId, DateTimeOffset now, CancellationToken ct, string? expectedRoomName = null);

    /// <summary>
    /// Read one reservation intent <em>without</em> consuming it — the JIT supervisor postback's
    /// authorization lookup. A pure read: never flips a status and never reports
    /// <c>UNKNOWN</c>; an unknown / consumed /
    /// delivered-but-unclaimed / expired / released / (optionally checked) wrong-scope token is
    /// simply <c>null</c>. The JIT spinup bypasses admission but must mirror the platform-owned
    /// ticket's scope and fresh TTL before taking its authenticated room-server later.
    /// </summary>
    Task<ReservationEntry?> GetAsync(RoomScope scope, string token, CancellationToken ct);

    /// <summary>
    /// The <em>non-expired</em>, issued-only pre-JOIN prime for one caller's
    /// <c>(roomName, playerId)</c> — the read twin of the <c>room_version</c> stamp on
    /// <c>CreateReservation</c> (DESIGN.md §16.2 <i>Reservation intents</i>). A pure read: never
    /// flips a status. Returns the <b>first (oldest-issued) in-flight match</b> under the
    /// scope key, or <c>null</c> when the caller holds no live issued reservation for that
    /// room. TTL-EXPIRED rows are excluded.
    /// </summary>
    Task<ReservationEntry?> GetActiveForPlayerRoomAsync(RoomScope scope, string roomName, string playerId, DateTimeOffset now, CancellationToken ct);

    /// <summary>
    /// Reconnect / hand-off / scope-cleanup primitive: close every non-terminal Issued row
    /// for <paramref name="roomName"/> in <paramref name="scope"/> to
    /// <see cref="ReservationStatus.Voided"/> with the <paramref name="reason"/> wire. Terminal
    /// rows (consumed / expired / released / voided) are untouched. Returns the void count.
    /// </summary>
    Task<int> VoidForRoomAsync(RoomScope scope, string roomName, string reason, DateTimeOffset now, CancellationToken ct);

    /// <summary>
    /// Count of unexpired, unconsumed reservation intents for <b>(scope, roomName)</b> —
    /// used by the strong-state release signal so a seat release only publishes when it would free a
    /// player's claim. TTL-past rows count as not-active (they have not yet been swept by
    /// <see cref="RemoveExpiredAsync"/>).
    /// </summary>
    Task<int> CountActiveForRoomAsync(RoomScope scope, string roomName, DateTimeOffset now, CancellationToken ct);

    /// <summary>
    /// Bulk <see cref="CountActiveForRoomAsync"/> for one <paramref name="scope"/>: a
    /// roomName → active-count map covering only entries with a non-zero count. Used by the
    /// scope-wide lobby-state projection enqueue, which must filter TTL-past intent rows on a
    /// single roster pass instead of the per-row N+1 the per-room form would force. Shares the
    /// unexpired-and-unconsumed predicate with the per-room max guard, so a room that drops to
    /// zero active intents stops appearing in the map.
    /// </summary>
    Task<IReadOnlyDictionary<string, int>> ListActiveRoomCountsAsync(RoomScope scope, DateTimeOffset now, CancellationToken ct);

    /// <summary>Purge every TTL-past reservation row. Returns the number purged.</summary>
    Task<int> RemoveExpiredAsync(DateTimeOffset now, CancellationToken ct);

    /// <summary>Drop every row stored under <c>(projectId, env)</c> — full env delete.</summary>
    Task<int> RemoveForEnvAsync(string projectId, string env, CancellationToken ct);

    /// <summary>
    /// Total reservation-intent row count — kept so the scope-removal path can surface a precise number in its audit log without changing the operator-facing wire shape (<c>ScopeClearCounts.ReservationsCancelled</c> stays <c>0</c>; see DESIGN.md §16.30.4).
    /// </summary>
    Task<int> CountAsync(CancellationToken ct);
}
