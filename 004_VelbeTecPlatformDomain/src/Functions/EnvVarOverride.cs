using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Functions;

/// <summary>Per-env override of a function env var. 'local' lives in <see cref="LocalOverride"/>.</summary>
public class EnvVarOverride : Entity, IProjectScoped
{
    /// <summary>
    /// One row per project, function, env and variable name; Env defaults to prod.
    /// </summary>
    public string ProjectId { get; set; } = string.Empty;
    public string FunctionId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string Name { get; set; } = string.Empty;
    public string OverrideValue { get; set; } = string.Empty;
    public DateTime OverriddenAt { get; set; }
    public string? OverriddenBy { get; set; }
}
