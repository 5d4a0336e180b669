/*
 * Immutable records that carry a function's summary for serialization with System.Text.Json,
 * nesting scaling, per-region replica and matchmaking data in one object; trailing parameters
 * default to null so callers can omit them.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using VelbeTec.Platform.Domain.Functions;

namespace VelbeTec.Platform.Application.Functions;

/// <summary>
/// Metrics24h serializes as "metrics_24h", and the defaulted members after UpdatedAt must stay last
/// in their order so positional callers keep working.
/// </summary>
public sealed record FunctionSummaryDto(
    string Id, string Name, string Description, string Runtime, string Status,
    IReadOnlyList<string> TriggerKinds, VersionRefDto CurrentVersion,
    [property: JsonPropertyName("metrics_24h")] FunctionMetricsDto Metrics24h,
    bool HasLocalOverride, DateTime UpdatedAt,
    ScalingSpecDto? Scaling = null,
    IReadOnlyList<ReplicaStateDto>? Replicas = null,
    [property: JsonPropertyName("matchmaking")] MatchmakingManifest? Matchmaking = null,
    string? Slug = null,
    string? Kind = null,
    string? ExecutorRun = null,
    string? HostingMode = null);

/// <summary>
/// Pairs a region name with that replica's status text.
/// </summary>
public sealed record ReplicaStateDto(string Region, string Status);

public sealed record ScalingSpecDto(
    string Policy, int DesiredReplicas, int MinReplicas, int MaxReplicas);
