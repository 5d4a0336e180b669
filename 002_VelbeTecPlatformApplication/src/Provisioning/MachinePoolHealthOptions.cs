namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// The time bounds and retry budget the pool health pass works within.
/// </summary>
public sealed record MachinePoolHealthOptions(TimeSpan UplinkLostGrace, TimeSpan BootTimeout, TimeSpan StartTimeout)
{
    /// <summary>The delay the first start retry waits.</summary>
    public TimeSpan StartRetryBaseDelay { get; init; } = TimeSpan.FromMinutes(1);

    /// <summary>How many start attempts a machine gets.</summary>
    public int StartRetryLimit { get; init; } = 5;

    /// <summary>
    /// Default bounds: 30 seconds of uplink grace and 10-minute boot and start timeouts; retries
    /// keep the one-minute base and five attempts.
    /// </summary>
    public static readonly MachinePoolHealthOptions Default = new(
        TimeSpan.FromSeconds(30),
        TimeSpan.FromMinutes(10),
        TimeSpan.FromMinutes(10));
}
