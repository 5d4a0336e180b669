/*
 * Immutable records carry command-line client data to and from JSON, with each property bound by
 * attribute to a snake_case key such as trace_id. The read-side records describe log lines and a
 * function's status with its current scaling. The write-side bodies wrap a partial scaling spec or
 * a deploy id.
 */
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Cli.Client;

/// <summary>
/// Data and Region default to null, so a log line can be built from only its five required fields.
/// </summary>
public sealed record CliLogLineDto(
    [property: JsonPropertyName("ts")] string Ts,
    [property: JsonPropertyName("level")] string Level,
    [property: JsonPropertyName("replica")] string Replica,
    [property: JsonPropertyName("msg")] string Msg,
    [property: JsonPropertyName("trace_id")] string TraceId,
    [property: JsonPropertyName("data")] string? Data = null,
    [property: JsonPropertyName("region")] string? Region = null);

public sealed record CliScalingSpecDto(
    [property: JsonPropertyName("policy")] string Policy,
    [property: JsonPropertyName("desired_replicas")] int DesiredReplicas,
    [property: JsonPropertyName("min_replicas")] int MinReplicas,
    [property: JsonPropertyName("max_replicas")] int MaxReplicas);

public sealed record CliFunctionOpsDto(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("slug")] string Slug,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("scaling_current")] CliScalingSpecDto? ScalingCurrent);

/// <summary>
/// Unlike CliScalingSpecDto, every field here is nullable, so a body can carry only the scaling
/// values it sets.
/// </summary>
public sealed record CliScaleSpecBody(
    [property: JsonPropertyName("policy")] string? Policy,
    [property: JsonPropertyName("desired_replicas")] int? DesiredReplicas,
    [property: JsonPropertyName("min_replicas")] int? MinReplicas,
    [property: JsonPropertyName("max_replicas")] int? MaxReplicas);

/// <summary>
/// Nests the spec under the same scaling_current key that CliFunctionOpsDto reads.
/// </summary>
public sealed record CliScaleBody([property: JsonPropertyName("scaling_current")] CliScaleSpecBody ScalingCurrent);

public sealed record CliRollbackBody([property: JsonPropertyName("deploy_id")] string DeployId);
