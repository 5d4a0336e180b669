using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Functions;

/// <summary>A build+deploy session per project and per <see cref="Kind"/>.
/// Its <see cref="Phase"/> is the client-pollable state of that session.</summary>
public class PlatformDeployment : Entity
{
    /// <summary>The project this deployment rolls.</summary>
    public string ProjectId { get; set; } = string.Empty;

    /// <summary>The project slug.</summary>
    public string Slug { get; set; } = string.Empty;

    /// <summary>The deployment scope (web / admin / shared / function / libraries).</summary>
    public string Kind { get; set; } = string.Empty;

    /// <summary>Client-pollable deployment-session state — <see cref="PlatformDeploymentPhases"/>.</summary>
    public string Phase { get; set; } = string.Empty;

    /// <summary>User-visible progress text for the current phase.</summary>
    public string? Message { get; set; }

    /// <summary>URL of the rolled target, or null for a kind with none.</summary>
    public string? RuntimeUrl { get; set; }

    /// <summary>Operator-facing public URL, when known.</summary>
    public string? PublicUrl { get; set; }

    /// <summary>Container image tag rolled by this session (null when no image was produced).</summary>
    public string? ImageTag { get; set; }

    /// <summary>Resource tag of this session.</summary>
    public string? Tag { get; set; }

    /// <summary>Target environment.</summary>
    public string? Env { get; set; }

    /// <summary>When this deployment session was accepted (UTC).</summary>
    public DateTime StartedAt { get; set; }

    /// <summary>Pipeline id that produced this row.</summary>
    public string? BuildId { get; set; }

    /// <summary>Serialized snapshot needed to resume this session after a restart.</summary>
    public string? ResumeJson { get; set; }

    /// <summary>Source sha this session rolls.</summary>
    public string? SourceSha { get; set; }

    /// <summary>Build-log URL.</summary>
    public string? BuildLogUrl { get; set; }

    /// <summary>UTC timestamp the session reached Deployed / Failed.</summary>
    public DateTime? CompletedAt { get; set; }
}

/// <summary>
/// <see cref="PlatformDeployment.Phase"/> vocabulary. In-flight phases are the
/// ones in which a session is still running; the others end the session.
/// </summary>
public static class PlatformDeploymentPhases
{
    /// <summary>
    /// Terminal phases are Deployed, Failed and Archived; CompletedAt is set on reaching Deployed
    /// or Failed.
    /// </summary>
    public const string Queued = "queued";
    public const string Uploading = "uploading";
    public const string Building = "building";
    public const string Deploying = "deploying";
    public const string Deployed = "deployed";
    public const string Failed = "failed";
    public const string Archived = "archived";

    /// <summary>True for a phase in which a deployment session is still running.</summary>
    public static bool IsInFlight(string? phase) =>
        phase is Queued or Uploading or Building or Deploying;

    /// <summary>
    /// Must list the same phases as IsInFlight; adding a phase means updating both.
    /// </summary>
    public static readonly string[] InFlight = { Queued, Uploading, Building, Deploying };
}
