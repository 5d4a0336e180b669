using System.Collections.Concurrent;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// The canonical "is this player entitled to be signed in right now" decision —feature gn's gate,
/// built now over the feature-go membership store: a player is admitted only if they hold an
/// OPEN, READY, non-stale room (the server enforces admission — the node's own allow check is
/// consulted/cached a few seconds, it never authoritatively denies on its own).
///
/// <para><b>Decision cache</b> (D10): allows are cached per (scope, player) for a short TTL
/// (<paramref name="decisionCacheTtl"/>, default 2s) and INVALIDATED on any join/leave for the
/// calling player, so a changed membership is seen within seconds with no polling by the node.
/// <b>Denies are re-checked every call</b> (no negative caching): a just-registered room is
/// admitted on the next sign-in while it is still warm — the
/// claim-then-miss race is a retryable connect, not a rejection.</para>
/// </summary>
public sealed class InMatchParticipationGate(
    IRoomParticipantStore participants,
    IRoomRegistry rooms,
    Func<DateTimeOffset>? now = null,
    TimeSpan? decisionCacheTtl = null) : IInMatchParticipationGate
{
    private readonly Func<DateTimeOffset> _now = now ?? (() => DateTimeOffset.UtcNow);
    private readonly TimeSpan _ttl = decisionCacheTtl ?? TimeSpan.FromSeconds(2);
    /// <summary>
    /// Allows are keyed per connection id as well, so an allow cached for one connection never
    /// admits a different one for the same player.
    /// </summary>
    private readonly ConcurrentDictionary<(RoomScope Scope, string Player, string ConnId), DateTimeOffset> _allows = new();

    public async Task<bool> IsInLiveRoomAsync(RoomScope scope, string playerId, string? connectionId, CancellationToken ct)
    {
        var now = _now();
        // A null connection id is folded into one fixed key slot, kept apart from every non-empty
        // claimed connection id.
        var key = (scope, playerId, connectionId ?? "");
        // A TTL of zero or less turns the cache off. Only allows are ever read here; a deny always
        // falls through to DecideAsync. With the 2s default, an allow cached at t=0 is reused
        // until just before t=2s.
        if (_ttl > TimeSpan.Zero && _allows.TryGetValue(key, out var cachedAt)
            && now - cachedAt < _ttl)
        {
            return true;
        }
        var decision = await DecideAsync(scope, playerId, connectionId, ct);
        if (decision && _ttl > TimeSpan.Zero)
        {
            // Keep the allow cache bounded: drop expired entries once it grows large.
            if (_allows.Count > 10_000)
            {
                // Pruning runs only above 10,000 entries and removes only expired ones, so a map
                // of still-fresh allows can stay above that size.
                PruneExpired(now);
            }
            // Stamped with the time read before the awaited decision, so the entry expires up to
            // one lookup's duration earlier than a full TTL.
            _allows[key] = now;
        }
        return decision;
    }

    private async Task<bool> DecideAsync(RoomScope scope, string playerId, string? connectionId, CancellationToken ct)
    {
        // Deduplicated with ordinal comparison so each room is looked up at most once.
        var names = new HashSet<string>(await participants.ListRoomNamesForPlayerAsync(scope, playerId, ct), StringComparer.Ordinal);
        if (names.Count == 0)
        {
            return false;
        }
        foreach (var roomName in names)
        {
            var room = await rooms.GetAsync(scope, roomName, ct);
            if (room is null || !RoomAdmission.Admits(room, callerIsMember: true))
            {
                continue;
            }
            if (connectionId is null)
            {
                // Node predating the claim endpoint (and the stateless platform-server seam):
                // admitted exactly as before (sign-in pops by name; rcon dropped while held).
                return true;
            }
            var participant = await participants.GetAsync(scope, roomName, playerId, ct);
            if (participant is null)
            {
                continue;
            }
            if (string.Equals(participant.ConnectionId, connectionId, StringComparison.Ordinal))
            {
                return true;
            }
            if (participant.ConnectionId is not null)
            {
                // Bound to another reservation (previous life) — denied until it proves presence.
                continue;
            }
            // Unbound: the first node to present the room's owner-minted reservation claims it.
            if (await participants.TryClaimConnectionAsync(scope, roomName, playerId, connectionId, ct))
            {
                // The claim changes this player's binding, so every cached allow for them in this
                // scope is dropped and re-decided against it.
                InvalidatePlayer(scope, playerId);
                return true;
            }
        }
        return false;
    }

    private void InvalidatePlayer(RoomScope scope, string playerId)
    {
        // Scans every key; enumerating a ConcurrentDictionary tolerates removals made during the
        // loop.
        foreach (var key in _allows.Keys)
        {
            if (key.Scope == scope && key.Player == playerId)
            {
                _allows.TryRemove(key, out _);
            }
        }
    }

    private void PruneExpired(DateTimeOffset now)
    {
        foreach (var pair in _allows)
        {
            // Expiry is age >= TTL, the exact complement of the read check's age < TTL.
            if (now - pair.Value >= _ttl)
            {
                _allows.TryRemove(pair.Key, out _);
            }
        }
    }
}
