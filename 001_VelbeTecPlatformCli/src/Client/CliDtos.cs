/*
 * Declares immutable records that System.Text.Json fills from snake_case JSON; each
 * JsonPropertyName fixes the wire name, so renaming a C# property leaves the JSON format
 * unchanged.
 */
using System;
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Cli.Client;

/// <summary>
/// Binds one JSON object holding a registry, a repository and an array of CliServerImageDto
/// entries.
/// </summary>
public sealed record CliServerImagesDto(
    [property: JsonPropertyName("registry")] string Registry,
    [property: JsonPropertyName("repository")] string Repository,
    [property: JsonPropertyName("images")] CliServerImageDto[] Images);
/// <summary>
/// The last two parameters have defaults, so JSON without processes_on_older_version or updated_at
/// still binds, giving 0 and null.
/// </summary>
public sealed record CliMachinePoolDto(
    [property: JsonPropertyName("executor_slug")] string ExecutorSlug,
    [property: JsonPropertyName("pop")] string Pop,
    [property: JsonPropertyName("desired_size")] int DesiredSize,
    [property: JsonPropertyName("rooms_per_machine")] int RoomsPerMachine,
    [property: JsonPropertyName("image_version")] string ImageVersion,
    [property: JsonPropertyName("phase")] string Phase,
    [property: JsonPropertyName("version")] int Version,
    [property: JsonPropertyName("processes_on_older_version")] int ProcessesOnOlderVersion = 0,
    [property: JsonPropertyName("updated_at")] DateTimeOffset? UpdatedAt = null);
