using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Health;

/// <summary>Per-POP per-system per-UTC-day availability rollup (HealthDayRollup
/// collection, HA2.7) — the single source of every current/long-range status read
/// (HA2.16-2.18). Missing closed days are materialized no-data days (HA2.12-2.14);
/// DetailJson is the per-signal minute shape (HA4.13).</summary>
public class HealthDayRollup : Entity
{
    public DateOnly Day { get; set; }
    public string Pop { get; set; } = string.Empty;
    public string System { get; set; } = string.Empty;
    public int GreenMinutes { get; set; }
    public int YellowMinutes { get; set; }
    public int RedMinutes { get; set; }
    /// <summary>
    /// FailedMinutes counts separately from the colour minutes. A no-data day leaves
    /// FailuresRecorded false even when minutes are zero.
    /// </summary>
    public int FailedMinutes { get; set; }
    /// <summary>Whether any probe failed this day — no-data closures must not count.</summary>
    public bool FailuresRecorded { get; set; }
    /// <summary>
    /// This is decimal, so percentage rounding stays exact when stored and compared.
    /// </summary>
    public decimal AvailabilityPct { get; set; }
    public string DetailJson { get; set; } = "{}";
}
