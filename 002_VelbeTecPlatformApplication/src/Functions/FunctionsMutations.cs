/*
 * Defines the body of a function update: every parameter is nullable and the last three default to
 * null, while JSON properties matching no parameter are kept in Unmapped.
 */
using System.Text.Json;
using VelbeTec.Platform.Domain.Functions;

namespace VelbeTec.Platform.Application.Functions;

public sealed record UpdateFunctionRequest(
    int? MemoryMb,
    int? TimeoutS,
    int? MaxConcurrency,
    string? Description,
    bool? Deprecated,
    string? DeprecationNote,
    IReadOnlyList<EnvVarOverrideInput>? EnvVars = null,
    string? HostingMode = null,
    string? ExecutorRun = null)
{
    /// <summary>
    ///  Unrecognised fields of the incoming JSON are captured here verbatim.
    /// </summary>
    [System.Text.Json.Serialization.JsonExtensionData]
    public Dictionary<string, JsonElement>? Unmapped { get; init; }
}

/// <summary>
/// One name and replacement value pair within EnvVars.
/// </summary>
public sealed record EnvVarOverrideInput(string Name, string OverrideValue);
