using VelbeTec.Platform.Domain.Matchmaking;

namespace VelbeTec.Platform.Application.Matchmaking.Placement;

/// <summary>
/// Pure computation of the <see cref="RoomPlacementStatus"/> for one room from the executor-owned
/// snapshot + lifetime-drain config. Kept out of the actor so the state machine (and its gate flags)
/// is unit-testable in isolation; the actor only owns storage. The lifecycle is computed on demand —
/// there is no timer or background task that flips state.
/// </summary>
public static class PlacementStateCalculator
{
    /// <summary>Stable, diagnostic-only wire name for the state (matches the locked taxonomy).</summary>
    public static string ToWireName(RoomPlacementState state) => state switch
    {
        RoomPlacementState.Open => "open",
        RoomPlacementState.Full => "full",
        RoomPlacementState.SelfClosed => "self_closed",
        RoomPlacementState.Draining => "draining",
        RoomPlacementState.SessionClosing => "session_closing",
        _ => "open",
    };

    /// <summary>
    /// Compute the read model. <paramref name="activeReservations"/> counts live non-expired
    /// reservations and folds into effective occupancy for the Full check.
    /// <paramref name="lifetimeSeconds"/> null / non-positive ⇒ no lifetime
    /// enforcement. Precedence: closing (session close in flight) > explicit self-close > draining >
    /// full > open.
    /// </summary>
    public static RoomPlacementStatus Compute(
        RoomEntry room,
        int activeReservations,
        int? lifetimeSeconds,
        int drainWindowSeconds,
        DateTimeOffset now)
    {
        var (draining, drainUntil) = ComputeDrain(
            room.RegisteredAt,
            lifetimeSeconds,
            drainWindowSeconds,
            now);

        string? cause = draining ? "lifetime" : null;

        // Reservations count as occupancy, so capacity 8 with 6 players and 2 reservations is
        // full.
        bool full = room.Players + activeReservations >= room.Capacity;

        // A room that is closing or closed reports that state even while draining or full.
        RoomPlacementState state = room.Closing
            ? RoomPlacementState.SessionClosing
            : !room.Open
                ? RoomPlacementState.SelfClosed
                : draining
                    ? RoomPlacementState.Draining
                    : full
                        ? RoomPlacementState.Full
                        : RoomPlacementState.Open;

        // OpenFlag reports room.Open unchanged, even when State is not Open.
        return new RoomPlacementStatus(
            state,
            Draining: draining,
            DrainCause: cause,
            DrainUntil: drainUntil,
            OpenFlag: room.Open);
    }

    /// <summary>
    /// Lifetime drain window per ADR-021/022: drain begins
    /// <paramref name="drainWindowSeconds"/> before the Edgegap lifetime expires
    /// (drainStart = registeredAt + lifetime - window). Returns not-draining when there is no
    /// registeredAt / non-positive lifetime (can't compute).
    /// </summary>
    private static (bool Draining, DateTimeOffset? DrainUntil) ComputeDrain(
        DateTimeOffset? registeredAt,
        int? lifetimeSeconds,
        int drainWindowSeconds,
        DateTimeOffset now)
    {
        // Any missing input yields no drain and a null DrainUntil, whatever the window is.
        if (registeredAt is null || lifetimeSeconds is null || lifetimeSeconds <= 0)
        {
            return (false, null);
        }

        DateTimeOffset end = registeredAt.Value + TimeSpan.FromSeconds(lifetimeSeconds.Value);
        DateTimeOffset drainStart = end - TimeSpan.FromSeconds(drainWindowSeconds);
        // Draining has no upper bound, so a room stays draining after the lifetime ends. With a
        // lifetime of 3600 and a window of 300, it drains from registeredAt+3300s onward. A zero
        // window starts draining exactly at the end.
        return (now >= drainStart, end);
    }
}
