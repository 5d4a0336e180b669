namespace VelbeTec.Platform.Domain.Provisioning;

/// <summary>
/// Pool lifecycle phases. The slot FSM deliberately does NOT encode these (see the interface
/// doc on why a burst can't be a long-lived slot); the pool row carries the phase.
/// </summary>
public static class PoolPhases
{
    /// <summary>Tracking a perpetual. No surge in flight.</summary>
    public const string Active = "active";

    /// <summary>A scheduled surge is onlining into the perpetual.</summary>
    public const string Converging = "converging";

    /// <summary>A retiring perpetual is draining its burst slots back to floor.</summary>
    public const string Destroying = "destroying";
}

/// <summary>Provenance of a serving (see Sources table, chapter 05).</summary>
public static class StartupSources
{
    /// <summary>
    /// Tags where a serving came from.
    /// </summary>
    public const string Machine = "machine";
    public const string Provider = "provider";
}
