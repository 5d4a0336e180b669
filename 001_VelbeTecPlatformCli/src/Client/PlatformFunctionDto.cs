using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Cli.Client;

/// <summary>A provisioned function (<c>GET /api/v1/platform-functions</c>).</summary>
public sealed record PlatformFunctionDto(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("project_id")] string ProjectId,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("slug")] string Slug,
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("language")] string Language,
    [property: JsonPropertyName("runtime_url")] string RuntimeUrl,
    [property: JsonPropertyName("deploy_status")] string DeployStatus,
    [property: JsonPropertyName("created_at")] DateTime CreatedAt,
    [property: JsonPropertyName("updated_at")] DateTime UpdatedAt);

/// <summary>A deployment's phase and timings (<c>GET /api/v1/deployments/{id}</c>).</summary>
public sealed record DeploymentInfo(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("project_id")] string ProjectId,
    [property: JsonPropertyName("slug")] string Slug,
    [property: JsonPropertyName("kind")] string Kind,
    [property: JsonPropertyName("phase")] string Phase,
    [property: JsonPropertyName("message")] string Message,
    [property: JsonPropertyName("runtime_url")] string? RuntimeUrl,
    [property: JsonPropertyName("public_url")] string? PublicUrl,
    [property: JsonPropertyName("image_tag")] string? ImageTag,
    [property: JsonPropertyName("started_at")] DateTime StartedAt,
    [property: JsonPropertyName("updated_at")] DateTime UpdatedAt,
    [property: JsonPropertyName("tag")] string? Tag = null,
    [property: JsonPropertyName("env")] string? Env = null);
