namespace VelbeTec.Platform.Cli.Client;

using System.Text.Json.Serialization;

/// <summary>
/// Catalog entry for a platform secret. The decrypted value is intentionally
/// not part of this wire shape — admins should never see secret material
/// through the same channel that renders the catalog table.
/// </summary>
public sealed record PlatformSecretDto(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("env")] string Env,
    [property: JsonPropertyName("last_set_at")] DateTime? LastSetAt,
    [property: JsonPropertyName("in_use_by")] string[] InUseBy);
