using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Health;

/// <summary>
/// Most recent liveness probe outcome for a function.
/// </summary>
public sealed record FunctionProbeResultModel(
    [property: JsonPropertyName("last_at")] DateTime LastAt,
    [property: JsonPropertyName("ok")] bool Ok
);
