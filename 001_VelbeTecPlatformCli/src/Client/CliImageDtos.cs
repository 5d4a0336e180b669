/*
 * Immutable records that System.Text.Json maps to and from snake_case JSON fields: registry
 * credentials with an expiry time, and images that hold a name plus tags, each tag carrying a
 * digest and an architecture.
 */
namespace VelbeTec.Platform.Cli.Client;

using System.Text.Json.Serialization;

public sealed record CliServerImageCredentialsDto(
    [property: JsonPropertyName("registry")] string Registry,
    [property: JsonPropertyName("repository")] string Repository,
    [property: JsonPropertyName("username")] string Username,
    [property: JsonPropertyName("secret")] string Secret,
    [property: JsonPropertyName("expires_at")] DateTime ExpiresAt
);

/// <summary>
/// InUseBy is optional, so a tag whose JSON omits in_use_by deserializes with null, not an empty
/// array.
/// </summary>
public sealed record CliServerImageTagDto(
    [property: JsonPropertyName("tag")] string Tag,
    [property: JsonPropertyName("digest")] string Digest,
    [property: JsonPropertyName("architecture")] string Architecture,
    [property: JsonPropertyName("in_use_by")] string[]? InUseBy = null
);

public sealed record CliServerImageDto(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("tags")] CliServerImageTagDto[] Tags
);
