/*
 * Holds the hosting state of one replica of a function, per project, env, region and deploy,
 * defaulting to live status with a 256 MB memory cap.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Functions;

/// <summary>Per-(function, env, region, deploy) hosting state.</summary>
public class Replica : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string FunctionId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string DeployId { get; set; } = string.Empty;
    public string Region { get; set; } = string.Empty;
    /// <summary>live | draining | cold | errored</summary>
    public string Status { get; set; } = "live";
    public int MemCapMb { get; set; } = 256;
    /// <summary>
    /// Nullable start time lets a replica exist before it has started.
    /// </summary>
    public DateTime? StartedAt { get; set; }
    public long UptimeS { get; set; }
    public int MemPeakMb { get; set; }
    public int CpuAvg15m { get; set; }
    /// <summary>
    /// Lifetime invocations is a long, unlike the int memory and CPU readings.
    /// </summary>
    public long InvocationsLifetime { get; set; }
    public DateTime? LastErrorAt { get; set; }
    public string? LastError { get; set; }
    /// <summary>Populated once the process exits.</summary>
    public string? ExitReason { get; set; }
}
