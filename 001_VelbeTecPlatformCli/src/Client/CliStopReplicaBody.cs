using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Cli.Client;

/// <summary>Body of <c>POST /api/v1/function-replicas/{id}:stop</c>; the reason may be null.</summary>
public sealed record CliStopReplicaBody([property: JsonPropertyName("reason")] string? Reason);
