namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// A standing launch reservation for a <see cref="RoomScope"/>: when it was taken, when it expires,
/// where the launch came from and which player requested it.
/// </summary>
public sealed record LaunchReservation(
    DateTimeOffset TakenAt,
    DateTimeOffset ExpiresAt,
    LaunchOrigin Origin,
    string RequestedByPlayerId);

/// <summary>
/// A launch reservation observed at expiry, carrying its room scope, origin and the time it was taken.
/// </summary>
public sealed record ExpiredLaunchReservation(
    RoomScope Scope,
    LaunchOrigin Origin,
    DateTimeOffset TakenAt);

/// <summary>
/// Result of taking a launch reservation. <see cref="Displaced"/> holds the reservation that the take
/// replaced, if any.
/// </summary>
public readonly record struct LaunchReservationTake(
    LaunchReservationOutcome Outcome,
    LaunchReservation? Displaced);
