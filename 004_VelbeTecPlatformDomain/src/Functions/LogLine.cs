/*
 * One captured log line tied to a project, function and replica, with level, timestamp and
 * optional region and trace id.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Functions;

/// <summary>Structured log line captured from a replica's stdout/stderr.</summary>
public class LogLine : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string FunctionId { get; set; } = string.Empty;
    public string Level { get; set; } = "info"; // info | warn | error | debug
    public string ReplicaId { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public DateTime Ts { get; set; }
    public string? Region { get; set; }
    public string? TraceId { get; set; }
    /// <summary>
    /// Extra structured data kept as a raw JSON string, not parsed here.
    /// </summary>
    public string? DataJson { get; set; }
}
