/*
 * Immutable manifest shape of a function trigger, mapped to snake_case JSON names; only type is
 * required, triggers default to enabled and every other field to null.
 */
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Domain.Functions;

/// <summary>
/// Records compare by value, but the list and dictionary members compare by reference.
/// </summary>
public sealed record ManifestTrigger(
    [property: JsonPropertyName("type")] string Type,
    [property: JsonPropertyName("enabled")] bool Enabled = true,
    [property: JsonPropertyName("cron")] string? Cron = null,
    [property: JsonPropertyName("timezone")] string? Timezone = null,
    [property: JsonPropertyName("catch_up")] string? CatchUp = null,
    [property: JsonPropertyName("timeout_s")] int? TimeoutS = null,
    [property: JsonPropertyName("cron_by_env")] IReadOnlyDictionary<string, string>? CronByEnv = null,
    [property: JsonPropertyName("entity")] string? Entity = null,
    [property: JsonPropertyName("fields")] IReadOnlyList<string>? Fields = null,
    [property: JsonPropertyName("ops")] IReadOnlyList<string>? Ops = null);
