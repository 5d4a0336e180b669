using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Cli.Client;

/// <summary>Declared function row.</summary>
public sealed record CliDeclaredFunctionDto(
    [property: JsonPropertyName("id")]            string Id,
    [property: JsonPropertyName("slug")]          string Slug,
    [property: JsonPropertyName("kind")]          string Kind,
    [property: JsonPropertyName("deploy_status")] string DeployStatus);

/// <summary>Deploy history row.</summary>
public sealed record CliDeployDto(
    [property: JsonPropertyName("id")]                 string   Id,
    [property: JsonPropertyName("sha")]                string   Sha,
    [property: JsonPropertyName("short_sha")]          string   ShortSha,
    [property: JsonPropertyName("status")]             string   Status,
    [property: JsonPropertyName("build_status")]       string   BuildStatus,
    [property: JsonPropertyName("build_error")]        string?  BuildError,
    [property: JsonPropertyName("started_at")]         DateTime StartedAt,
    [property: JsonPropertyName("finished_at")]        DateTime? FinishedAt,
    [property: JsonPropertyName("functions_deployed")] string[] FunctionsDeployed,
    [property: JsonPropertyName("functions_failed")]   string[] FunctionsFailed);

/// <summary>Function replica row.</summary>
public sealed record CliReplicaDto(
    [property: JsonPropertyName("id")]          string Id,
    [property: JsonPropertyName("function_id")] string FunctionId,
    [property: JsonPropertyName("deploy_id")]   string DeployId,
    [property: JsonPropertyName("region")]      string Region,
    [property: JsonPropertyName("status")]      string Status,
    [property: JsonPropertyName("started_at")]  DateTime? StartedAt,
    [property: JsonPropertyName("uptime_s")]    long UptimeS);
