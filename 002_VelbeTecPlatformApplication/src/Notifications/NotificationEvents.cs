using System.Text.Json;
using VelbeTec.Platform.Domain.Common;
using VelbeTec.Platform.Domain.Notifications;

namespace VelbeTec.Platform.Application.Notifications;

/// <summary>
/// The inbound notification vocabulary. A deploy pipeline / env-lifecycle /
/// schema-migration producer ENQUEUES these; the dispatcher deliberates. No
/// producer names a webhook or a vendor directly — the enqueued payload is
/// vendor-neutral exactly like <see cref="NotificationRule"/>.
///
/// Payload shapes mirror the routing rules 1:1: deployments carry
/// project_id/env, schema_change carries project_id/env, health_status
/// carries project_id/env, and system_alert (excess-red
/// summary-of-summaries) carries project_id/env. All rules default
/// disabled: an enqueued event with no enabled matching destination settles
/// to `skipped` by design (nothing to notify, audited as such).
/// </summary>
public static class NotificationEvents
{
    // Producer identity: who owns the enqueue authority (AD: the platform owns
    // notifications; producers ride one auth surface). These strings are the
    // `producer` column and the X-Service-Name header on enqueue calls.
    public const string DeployPipelineProducer = "deploy-pipeline";
    /// <summary>
    /// Env-lifecycle events are queued under payload kind "deployment", so the deployment rule
    /// routes them alongside function deploys.
    /// </summary>
    public const string EnvLifecycleProducer = "env-lifecycle";
    public const string SchemaServiceProducer = "schema-service";
    public const string HealthPollerProducer = "health-poller";

    /// <summary>A function deployed live to an environment (AD sketch payload).</summary>
    public static NotificationQueueItem Deployed(
        string projectId, string env, string slug, string? deploymentId, string publicUrl)
        => New(projectId, env, "deployment", DeployPipelineProducer, new()
        {
            ["event"] = "function_deployed",
            ["slug"] = slug,
            ["deployment_id"] = deploymentId,
            ["public_url"] = publicUrl,
        });

    /// <summary>A named environment was created.</summary>
    public static NotificationQueueItem NewEnv(
        string projectId, string envName, string envId, string? copyFromEnvId, string state)
        => New(projectId, envName, "deployment", EnvLifecycleProducer, new()
        {
            ["event"] = "new_env",
            ["env_id"] = envId,
            ["name"] = envName,
            ["copy_from_env_id"] = copyFromEnvId,
            ["state"] = state,
        });

    /// <summary>A schema-service migration committed on an environment.</summary>
    public static NotificationQueueItem MigrationApplied(
        string projectId, string env, string migrationId, int? version)
        => New(projectId, env, "schema_change", SchemaServiceProducer, new()
        {
            ["event"] = "migration_applied",
            ["migration_id"] = migrationId,
            ["version"] = version,
        });

    /// <summary>
    /// A public environment's aggregate health changed once the debounce has
    /// confirmed it across consecutive sweeps. Transitions INTO the alerted
    /// set (red/yellow) map to the taxonomy's yellow event (status drift) and
    /// red event (breaking); every other transition reads as ok-state recovery.
    /// </summary>
    public static NotificationQueueItem HealthStatusChanged(
        string projectId, string env, string status, string previous, string redSystems, string yellowSystems)
        => New(projectId, env, "health_status", HealthPollerProducer, new()
        {
            ["event"] = status switch { "red" => "status_red", "yellow" => "status_yellow", _ => "status_recovered" },
            ["status"] = status,
            ["previous"] = previous,
            ["red_systems"] = string.IsNullOrEmpty(redSystems) ? null : redSystems,
            ["yellow_systems"] = string.IsNullOrEmpty(yellowSystems) ? null : yellowSystems,
        });

    /// <summary>
    /// Null payload values are written as JSON nulls rather than dropped, so each factory's keys
    /// are present even when unset.
    /// </summary>
    private static NotificationQueueItem New(
        string projectId, string env, string payloadKind, string producer,
        Dictionary<string, object?> payload)
    {
        // One clock read, so CreatedAt equals UpdatedAt on a fresh item; two separate reads could
        // differ.
        var now = DateTime.UtcNow;
        // Env is trimmed and lower-cased, so " Prod " is stored as "prod", and a null env throws
        // here. Payload fields such as NewEnv's "name" keep the caller's original casing.
        return new NotificationQueueItem
        {
            Id = Ids.New("ntf"),
            ProjectId = projectId,
            Env = env.Trim().ToLowerInvariant(),
            PayloadKind = payloadKind,
            Producer = producer,
            Payload = JsonSerializer.Serialize(payload),
            CreatedAt = now,
            UpdatedAt = now,
        };
    }
}
