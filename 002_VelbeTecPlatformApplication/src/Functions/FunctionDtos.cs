/*
 * Immutable positional records carrying data about functions: environment variables, metrics,
 * error aggregates, alert rules and local override sessions.
 */
using System.Text.Json.Serialization;
using VelbeTec.Platform.Application.Common;
namespace VelbeTec.Platform.Application.Functions;

public sealed record EnvVarDto(
    string Name,
    string Value,
    string Source,
    string? ManifestValue,
    string? OverrideValue,
    DateTime? OverriddenAt,
    UserRefDto? OverriddenBy);

/// <summary>
/// The property: target puts the JSON name on the generated Spark24h property, so System.Text.Json
/// writes and reads it as spark_24h instead of under its default naming.
/// </summary>
public sealed record FunctionMetricsDto(
    int Invocations,
    int Errors,
    double ErrorRate,
    double? P50Ms,
    double? P95Ms,
    double? P99Ms,
    int ColdStarts,
    [property: JsonPropertyName("spark_24h")] IReadOnlyList<int> Spark24h);

public sealed record FunctionErrorAggregateDto(string Name, int Count, double Pct);

public sealed record AlertRuleDto(string Id, string Condition, string Channel, bool Enabled, bool Firing);

public sealed record LocalOverrideDto(
    string Developer,
    string Host,
    DateTime StartedAt,
    string CliVersion,
    int Pid);
