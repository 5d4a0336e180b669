using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Cli.Client;

/// <summary>
/// Declarative function body uploaded inside the deploy archive. <c>HostingMode</c>
/// is serialised as <c>hosting_mode</c> and <c>ExecutorRun</c> as
/// <c>executor_run</c>; both default to null.
/// </summary>
public sealed record CliDeclareFunctionBody(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("slug")] string Slug,
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("runtime"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Runtime,
    [property: JsonPropertyName("description")] string Description,
    [property: JsonPropertyName("secrets")] string[] Secrets,
    [property: JsonPropertyName("env_vars")] Dictionary<string, string> EnvVars,
    [property: JsonPropertyName("hosting_mode")] string? HostingMode = null,
    [property: JsonPropertyName("executor_run"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? ExecutorRun = null);
