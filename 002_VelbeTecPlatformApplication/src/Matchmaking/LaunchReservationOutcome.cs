namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Result of trying to take a scope's launch reservation: taken, taken over from an expired one,
/// or refused because a younger reservation still stands.
/// </summary>
public enum LaunchReservationOutcome
{
    Taken,
    TakenAfterExpiry,
    Refused,
}
