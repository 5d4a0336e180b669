using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Health;

/// <summary>
/// Aggregated invocation counters for a single function since <see cref="Since"/>.
/// </summary>
public sealed record FunctionInvocationCountersModel(
    [property: JsonPropertyName("since")] DateTime Since,
    [property: JsonPropertyName("series_id")] string SeriesId,
    [property: JsonPropertyName("invocations")] long Invocations,
    [property: JsonPropertyName("failures")] long Failures,
    [property: JsonPropertyName("timeouts")] long Timeouts,
    [property: JsonPropertyName("upstream_5xx")] long Upstream5xx,
    [property: JsonPropertyName("last_success_at")] DateTime? LastSuccessAt,
    [property: JsonPropertyName("last_failure_at")] DateTime? LastFailureAt,
    [property: JsonPropertyName("last_duration_ms")] int? LastDurationMs,
    [property: JsonPropertyName("last_overhead_ms")] int? LastOverheadMs
);
