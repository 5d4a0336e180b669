namespace VelbeTec.Platform.Application.Matchmaking.Placement;

/// <summary>
/// The shipped pure Decide — deterministic, no store, no clock, no random source outside
/// <see cref="PlacementFillStrategy.Random"/>'s seed: identical input → identical verdict.
/// <para/>
/// CAPACITY: a room has a seat when its live players plus its active reservations stay below
/// <c>min(room.Capacity, config.MaxPlayersPerMatch)</c> — the effective ceiling.
/// <para/>
/// <see cref="PlacementInput.Candidates"/> arrives already narrowed by the CALLER to the rooms the
/// caller may land in.
/// <para/>
/// SELECTION ORDER:
/// <list type="number">
/// <item>The affinity room, when the request names one that is among the candidates and the caller
/// is a returning participant or the room is open, not draining and has a seat.</item>
/// <item>Open, non-draining, non-reservation-only rooms with a seat, ranked by
/// <see cref="PlacementInput.Config"/>'s fill strategy (ties → ordinal room-name):
/// <list type="bullet">
/// <item><see cref="PlacementFillStrategy.FillFirst"/>: the most-filled room.</item>
/// <item><see cref="PlacementFillStrategy.Even"/>: the least-filled room.</item>
/// <item><see cref="PlacementFillStrategy.Random"/>: a SEED-DETERMINISTIC shuffle
/// (<see cref="DeterministicHash"/>) — the same seed always picks the same room.</item>
/// </list></item>
/// <item>A reservation-only room whose active reservations stay below the effective ceiling,
/// most-reserved first.</item>
/// <item>Nothing fits → START with the coordinator-minted room name.</item>
/// </list>
/// </summary>
public sealed class DefaultPlacementAlgorithm : IPlacementAlgorithm
{
    public PlacementVerdict Decide(PlacementInput input)
    {
        // Example: Capacity 8 with MaxPlayersPerMatch 6 gives a ceiling of 6. With the config
        // unset, the ceiling is the room's 8.
        var config = input.Config;
        // Null means "no configured ceiling" → int.MaxValue here;
        // EffectiveCapacity still takes the room's own Capacity as the binding constraint.
        var effectiveMax = config.MaxPlayersPerMatch ?? int.MaxValue;

        // 0. AFFINITY SOFT PREFERENCE: if the caller names an affinity
        //    room that exists among the candidates and is safe, place there.
        //    "Safe" = the caller is a returning participant, OR the room is a
        //    target like any other (open, not draining, has headroom).
        var affinityRoomName = input.Request.AffinityRoomName;
        if (affinityRoomName is not null)
        {
            // Room names match ordinally, and with duplicate names the first candidate wins.
            var affinityRoom = input.Candidates.FirstOrDefault(c => c.RoomName == affinityRoomName);
            if (affinityRoom is not null)
            {
                // A returning participant is placed even when the room is closed, draining or
                // full. The seat check applies only to other callers.
                var anchoredToThisPlayer = input.Request.IsReturningParticipant;
                // Reservations count as taken seats. With a ceiling of 6, 4 players and 1
                // reservation leave a seat, but 4 players and 2 reservations do not.
                var safeTarget = affinityRoom.Open && !affinityRoom.Draining && HasSeats(affinityRoom, effectiveMax);
                if (anchoredToThisPlayer || safeTarget)
                    return PlacementVerdict.Place(affinityRoom.RoomName);
            }
            // Missing or unsafe affinity room → fall through to normal rules.
        }

        // 1–2. PLAYER PLACEMENT: prefer an open room with headroom, ranked
        //      by the matchmaker's fill strategy. Draining and reservation-only
        //      rooms stay out of this pool.
        var activeRooms = input.Candidates
            .Where(c => c.Open && !c.Draining && !c.ReservationOnly && HasSeats(c, effectiveMax))
            .ToList();
        // An empty pool yields null here, which falls through to the reservation-only step.
        var active = PickByStrategy(activeRooms, config.FillStrategy, input.Seed);
        if (active is not null)
            return PlacementVerdict.Place(active.RoomName);

        // 3. RESERVATION-ONLY PLACEMENT: the most-reserved reservation-only room
        //    that still has room for another reservation.
        var reserved = input.Candidates
            .Where(c => c.ReservationOnly && c.ActiveReservations < EffectiveCapacity(c, effectiveMax))
            .OrderByDescending(c => c.ActiveReservations)
            .ThenBy(c => c.RoomName, StringComparer.Ordinal)
            .FirstOrDefault();
        // Reservation-only rooms are checked on reservations alone; players are not counted. With
        // a ceiling of 10, 9 reservations qualify and 10 do not.
        if (reserved is not null)
            return PlacementVerdict.Place(reserved.RoomName);

        // 4. NEW ROOM: start under the coordinator-minted name.
        return PlacementVerdict.Start(input.Request.MintedRoomName);
    }

    /// <summary>
    /// The effective per-instance ceiling: the room's own capacity, clamped by the
    /// matchmaker's configured <see cref="PlacementConfig.MaxPlayersPerMatch"/>.
    /// </summary>
    private static int EffectiveCapacity(CandidateRoom room, int configuredMax) =>
        Math.Min(room.Capacity, configuredMax);

    /// <summary>Ample seats for one more claim under the effective capacity.</summary>
    private static bool HasSeats(CandidateRoom room, int configuredMax) =>
        room.Players + room.ActiveReservations < EffectiveCapacity(room, configuredMax);

    /// <summary>
    /// Pick a candidate under the given fill strategy (<see cref="PlacementInput.Config"/>):
    /// FillFirst → most-filled room (fewest remaining seats); Even → least-filled
    /// room (most remaining seats); Random → the seed-deterministic shuffle — the
    /// SAME <paramref name="seed"/> always yields the same pick. Ties under every strategy
    /// break by ordinal room name, the determinism contract.
    /// </summary>
    private static CandidateRoom? PickByStrategy(
        List<CandidateRoom> candidates, PlacementFillStrategy strategy, long seed) => strategy switch
    {
        // FillFirst: most-FILLED room first = most players, fewest remaining seats.
        PlacementFillStrategy.FillFirst => candidates
            .OrderByDescending(c => c.Players)
            .ThenBy(c => c.RoomName, StringComparer.Ordinal)
            .FirstOrDefault(),
        // Even: least-filled room first = fewest players, most remaining seats.
        PlacementFillStrategy.Even => candidates
            .OrderBy(c => c.Players)
            .ThenBy(c => c.RoomName, StringComparer.Ordinal)
            .FirstOrDefault(),
        // Random: the SEED-DETERMINISTIC shuffle — order by a pure hash of
        // (seed, room name); the same seed yields the same order, never a random
        // source.
        PlacementFillStrategy.Random => candidates
            .OrderBy(c => DeterministicHash(seed, c.RoomName))
            .ThenBy(c => c.RoomName, StringComparer.Ordinal)
            .FirstOrDefault(),
        // A strategy this pure algorithm doesn't know — first candidate.
        _ => candidates.FirstOrDefault(),
    };

    /// <summary>
    /// FNV-1a over (seed, room name) — a stable, seed-sensitive order key for the
    /// <see cref="PlacementFillStrategy.Random"/> shuffle: same seed → same order,
    /// different seeds → usually different. (<c>string.GetHashCode</c> is NOT
    /// deterministic across processes; this is.)
    /// </summary>
    private static ulong DeterministicHash(long seed, string roomName)
    {
        // Needed so the 64-bit multiply wraps instead of throwing in a checked build.
        unchecked
        {
            // XOR-ing the seed into the offset basis makes every key depend on it. A negative
            // seed's bits are reinterpreted as ulong.
            var hash = 0xcbf29ce484222325UL ^ (ulong)seed;
            foreach (var ch in roomName)
            {
                // Each UTF-16 char is folded in whole, not byte by byte.
                hash ^= ch;
                hash *= 0x100000001b3UL;
            }
            return hash;
        }
    }
}
