/*
 * Decides search timeout inclusively: a 30.0-second-old request with a 30-second limit has timed
 * out.
 */
namespace VelbeTec.Platform.Application.Matchmaking.Placement;

public static class PlacementTimeoutPolicy
{
    public static bool HasTimedOut(double requestAgeSeconds, int searchTimeoutSeconds) =>
        requestAgeSeconds >= searchTimeoutSeconds;
}
