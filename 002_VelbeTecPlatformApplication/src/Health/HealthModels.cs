/*
 * Latency summaries written to JSON under explicit snake_case names: overall percentiles plus a
 * time series of p95 samples.
 */
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Health;

public sealed record FunctionLatencyModel(
    [property: JsonPropertyName("p50_ms")] double? P50Ms,
    [property: JsonPropertyName("p95_ms")] double? P95Ms,
    [property: JsonPropertyName("p99_ms")] double? P99Ms,
    [property: JsonPropertyName("series")] IReadOnlyList<FunctionLatencyPointModel> Series);

/// <summary>
/// P95Ms is nullable, so a sample can carry a timestamp without a value.
/// </summary>
public sealed record FunctionLatencyPointModel(
    [property: JsonPropertyName("at")] DateTime At,
    [property: JsonPropertyName("p95_ms")] double? P95Ms);
