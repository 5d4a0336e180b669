using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Notifications;

/// <summary>Persisted health-transition state for the background slack cron (H4.5) — survives
/// restarts. Singleton at HealthAlertState.SingletonId. Immediate critical pushes arm a short
/// blip timer (pending) before committing an "open" episode; only when the open episode is
/// RECOVERED do we post the consolidated duration summary (every fired sub-alert recovered).</summary>
public class HealthAlertState : Entity
{
    /// <summary>
    /// All reads and writes must use this fixed id, so only one state document exists.
    /// </summary>
    public const string SingletonId = "health_alert_state";
    /// <summary>Last overall status observed by the cron.</summary>
    public string LastOverall { get; set; } = string.Empty;
    /// <summary>Worst committed status of the current episode; empty when none open.</summary>
    public string EpisodeStatus { get; set; } = string.Empty;
    /// <summary>Uncommitted worst status — a red/yellow report awaiting the blip window before
    /// it is committed as an episode (or cleared when green/silence arrives first). Empty after
    /// commit/clear.</summary>
    public string PendingStatus { get; set; } = string.Empty;
    /// <summary>
    /// PendingCount goes with PendingStatus, and resets when the pending report commits or clears.
    /// </summary>
    public int PendingCount { get; set; }
    /// <summary>Consecutive healthy classified snapshots — closes the episode after 2.</summary>
    public int ConsecutiveHealthy { get; set; }
}
