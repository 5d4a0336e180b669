namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>
/// The shape every scheduler kind reports against a fire, so a scheduled invocation reads as one record
/// wherever it was triggered from. <c>HttpStatus</c> is the runtime's status rather than a success flag;
/// a null status means the call never produced one (it timed out).
/// </summary>
public sealed record ScheduledFireResult(bool Ok, int? HttpStatus, double DurationS, string Status, string? Error)
{
    public static ScheduledFireResult Success(int httpStatus, double durationS)
        => new(true, httpStatus, durationS, "ok", null);

    /// <summary>
    /// Unlike Success, the status is optional here.
    /// </summary>
    public static ScheduledFireResult Failed(int? httpStatus, double durationS, string error)
        => new(false, httpStatus, durationS, "error", error);

    /// <summary>
    /// HttpStatus is null because a timed-out call never got a status back.
    /// </summary>
    public static ScheduledFireResult TimedOut(double durationS)
        => new(false, null, durationS, "timeout", "scheduled invocation timed out");
}
