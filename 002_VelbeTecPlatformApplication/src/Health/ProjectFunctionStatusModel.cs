using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Health;

/// <summary>
/// Per-function deploy + live status within an env.
/// </summary>
public sealed record ProjectFunctionStatusModel(
    [property: JsonPropertyName("env")] string Env,
    [property: JsonPropertyName("slug")] string Slug,
    [property: JsonPropertyName("function_id")] string FunctionId,
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("deploy_status")] string DeployStatus,
    [property: JsonPropertyName("enabled")] bool Enabled,
    [property: JsonPropertyName("revision")] string Revision,
    [property: JsonPropertyName("revision_ready")] bool? RevisionReady,
    [property: JsonPropertyName("deployed_at")] DateTime? DeployedAt,
    [property: JsonPropertyName("counters")] FunctionInvocationCountersModel Counters,
    [property: JsonPropertyName("probe")] FunctionProbeResultModel Probe,
    [property: JsonPropertyName("latency")] FunctionLatencyModel Latency
);
