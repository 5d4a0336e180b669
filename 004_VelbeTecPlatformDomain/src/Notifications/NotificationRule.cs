using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Notifications;

/// <summary>Binds a payload kind to a route (NP3.18). One enabled route per kind
/// is still the effective delivery rule; <see cref="Enabled"/> keeps a disabled
/// binding recoverable instead of forcing delete/recreate.</summary>
public class NotificationRule : Entity
{
    public string WebhookId { get; set; } = string.Empty;
    /// <summary>deployment | signup | health_alert</summary>
    public string PayloadKind { get; set; } = "deployment";
    /// <summary>
    /// Defaults to enabled, so a newly created binding routes immediately.
    /// </summary>
    public bool Enabled { get; set; } = true;
}
