namespace VelbeTec.Platform.Domain.Health;

public static class HealthOutcomes
{
    public const string Ok = "ok";
    /// <summary>
    /// A non-OK result produced a stale digest.
    /// </summary>
    public const string Degraded = "degraded";     // a non-OK result produced a stale digest
    public const string Failed = "failed";         // generation threw past its retry budget
}
