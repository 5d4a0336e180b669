/*
 * String constants naming notification payload kinds: health status, schema change and deployment.
 */
namespace VelbeTec.Platform.Domain.Notifications;

// NOTE: Explicit payload only (NFR-2).

public static class NotificationPayloadKinds
{
    public const string HealthStatus = "health_status";
    public const string SchemaChange = "schema_change";
    public const string Deployment = "deployment";
}
