/*
 * Immutable record types describing a machine's startup environment, its startup progress reports,
 * and per-machine and per-pool consumption. Multi-word properties carry explicit snake_case JSON
 * names. Unannotated ones such as Phase, Env, From and Id serialize under their C# names unless
 * the serializer options apply a naming policy. Pool consumption nests a list of per-machine
 * records.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Provisioning;

public sealed record MachineStartupEnvironmentDto(
    [property: JsonPropertyName("machine_id")] string MachineId,
    [property: JsonPropertyName("pool_id")] string PoolId,
    [property: JsonPropertyName("provider_tags")] IReadOnlyList<string> ProviderTags,
    [property: JsonPropertyName("environment")] IReadOnlyDictionary<string, string> Environment,
    [property: JsonPropertyName("environment_file")] string EnvironmentFile,
    [property: JsonPropertyName("user_data")] string UserData);

/// <summary>
/// ExitCode is nullable, so a report can carry null instead of a code.
/// </summary>
public sealed record StartupReportDto(
    string Phase,
    string Status,
    [property: JsonPropertyName("exit_code")] int? ExitCode,
    string Detail,
    DateTime At,
    string Source);

/// <summary>
/// The nullable billing bounds and TrafficBytes let null stand apart from a real zero.
/// </summary>
public sealed record MachineConsumptionDto(
    string Id,
    string State,
    [property: JsonPropertyName("billable_from")] DateTime? BillableFrom,
    [property: JsonPropertyName("billable_to")] DateTime? BillableTo,
    [property: JsonPropertyName("machine_hours")] double MachineHours,
    [property: JsonPropertyName("traffic_bytes")] long? TrafficBytes);

/// <summary>
/// Nothing here ties the pool-level MachineHours or TrafficBytes to the totals of the Machines
/// list.
/// </summary>
public sealed record MachinePoolConsumptionDto(
    [property: JsonPropertyName("project_id")] string ProjectId,
    string Env,
    [property: JsonPropertyName("executor_slug")] string ExecutorSlug,
    string Pop,
    [property: JsonPropertyName("pool_id")] string PoolId,
    DateTime From,
    DateTime To,
    [property: JsonPropertyName("machine_hours")] double MachineHours,
    [property: JsonPropertyName("traffic_bytes")] long? TrafficBytes,
    [property: JsonPropertyName("traffic_source")] string TrafficSource,
    IReadOnlyList<MachineConsumptionDto> Machines);
