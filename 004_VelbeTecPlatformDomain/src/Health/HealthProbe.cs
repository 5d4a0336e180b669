using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Health;

/// <summary>A synthetic probe record (HealthProbe collection, HA2.4). Every pulse
/// outcome (succeeded and failed alike) is a row; only failures count toward the
/// day rollup's FailuresRecorded (HA2.8-2.10). Retention: 30-day TTL (HA2.11).</summary>
public class HealthProbe : Entity
{
    public DateTime Ts { get; set; }
    public string Pop { get; set; } = string.Empty;
    public string System { get; set; } = string.Empty;
    /// <summary>Single-probe status (green/yellow/red) — red whenever any layer failed.</summary>
    public string Status { get; set; } = "green";
    /// <summary>The failed layer's fingerprint signal (contract HealthSignal).</summary>
    public string? Signal { get; set; }
    /// <summary>
    /// Outcome and MetricsJson are optional; a successful probe may leave Signal null.
    /// </summary>
    public string? Outcome { get; set; }
    public string? MetricsJson { get; set; }
}
