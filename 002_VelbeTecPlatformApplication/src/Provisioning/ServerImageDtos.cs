using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// One tag in a server image's history stack. PushedAt is when the tag was pushed.
/// InUseBy lists the org slugs whose provisioned instance holds this digest.
/// </summary>
public sealed record ServerImageTagDto(
    string Tag,
    string Digest,
    string Architecture,
    [property: JsonPropertyName("size_bytes")] long? SizeBytes,
    [property: JsonPropertyName("pushed_at")] DateTime PushedAt,
    [property: JsonPropertyName("in_use_by")] IReadOnlyList<string> InUseBy);

/// <summary>One image with its tag stack + capacity meter.</summary>
public sealed record ServerImageDto(
    string Name,
    IReadOnlyList<ServerImageTagDto> Tags,
    int Held,
    [property: JsonPropertyName("max_tags")] int MaxTags);

/// <summary>The per-image retention rule.</summary>
public sealed record ServerImageRetentionDto(
    [property: JsonPropertyName("max_tags_per_image")] int MaxTagsPerImage,
    string Rule);

/// <summary>The registry's image catalog.</summary>
public sealed record ServerImageListDto(
    string Registry,
    string Repository,
    IReadOnlyList<ServerImageDto> Images,
    ServerImageRetentionDto Retention);

/// <summary>
/// The push material: an expiring token plus ready-to-paste commands.
/// </summary>
public sealed record ServerImageCredentialsDto(
    string Registry,
    string Repository,
    string Username,
    string Secret,
    [property: JsonPropertyName("expires_at")] DateTime ExpiresAt,
    [property: JsonPropertyName("login_command")] string LoginCommand,
    [property: JsonPropertyName("push_example")] string PushExample);
