/*
 * Holds the input for creating a function: name, description and runtime are required, and every
 * other setting defaults to null when omitted.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Functions;

public sealed record CreateFunctionRequest(
    string Name,
    string Description,
    string Runtime,
    string? Slug = null,
    string? Kind = null,
    int? MemoryMb = null,
    int? MaxConcurrency = null,
    IReadOnlyList<string>? Secrets = null,
    IReadOnlyDictionary<string, string>? EnvVars = null,
    string? HostingMode = null,
    string? ExecutorRun = null)
{
    /// <summary>
    /// System.Text.Json gathers any incoming property that matches no other member into this
    /// dictionary, keyed by property name, instead of dropping it.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, JsonElement>? Unmapped { get; init; }
}
