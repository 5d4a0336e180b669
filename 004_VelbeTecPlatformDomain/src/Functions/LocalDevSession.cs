/*
 * Records one developer's local run of a project's functions: the host, optional process id, the
 * function ids covered, start time and CLI version.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Functions;

/// <summary>Developer's local-dev session · records who is running which
/// functions locally.</summary>
public class LocalDevSession : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Developer { get; set; } = string.Empty;
    public string Host { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, unlike LocalOverride.Pid.
    /// </summary>
    public int? Pid { get; set; }
    public List<string> FunctionIds { get; set; } = new();
    public DateTime StartedAt { get; set; }
    public string CliVersion { get; set; } = string.Empty;
}
