/*
 * Defines immutable positional records that carry a function's full description for
 * System.Text.Json serialization, where the property-targeted attributes pin Metrics24h and
 * Matchmaking to the fixed JSON keys metrics_24h and matchmaking. The trailing optional parameters
 * default to null, so callers that pass only the required arguments still compile, and
 * FunctionExecuteDto nests inside as the Execute value.
 */
using System.Text.Json.Serialization;
using VelbeTec.Platform.Domain.Functions;

namespace VelbeTec.Platform.Application.Functions;

// Detail-page DTO. `matchmaking` is the queue manifest; backend functions without one
// keep working (it defaults to null).
public sealed record FunctionDto(
    string Id,
    string Name,
    string Description,
    string Runtime,
    string Status,
    string Auth,
    FunctionExecuteDto Execute,
    int MemoryMb,
    int TimeoutS,
    int MaxConcurrency,
    ScalingSpecDto ScalingCurrent,
    ScalingSpecDto ScalingDefaults,
    bool Deprecated,
    string DeprecationNote,
    System.Collections.Generic.IReadOnlyList<TriggerDto> Triggers,
    System.Collections.Generic.IReadOnlyList<SecretBindingDto> Secrets,
    System.Collections.Generic.IReadOnlyList<EnvVarDto> EnvVars,        // non-secret overrides
    [property: JsonPropertyName("metrics_24h")] FunctionMetricsDto Metrics24h,
    System.Collections.Generic.IReadOnlyList<FunctionErrorAggregateDto> TopErrors,
    System.Collections.Generic.IReadOnlyList<AlertRuleDto> Alerts,
    LocalOverrideDto LocalOverride,
    VersionRefDto CurrentVersion,
    System.Collections.Generic.IReadOnlyList<string> Versions,
    string CodePreview,                 // module source
    [property: JsonPropertyName("matchmaking")] MatchmakingManifest? Matchmaking = null,
    string? Slug = null,
    string? Kind = null,
    string? DeployStatus = null,         // backend deployment state
    string? ExecutorRun = null,          // external executor run URI
    string? HostingMode = null);

/// <summary>
/// Holds three independent flags, Client, Server and Backend; nothing in the record requires
/// exactly one to be true, so any combination, all false included, can be built.
/// </summary>
public sealed record FunctionExecuteDto(
    bool Client,
    bool Server,
    bool Backend);
