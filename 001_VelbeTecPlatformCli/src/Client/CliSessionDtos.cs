using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Cli.Client;

/// <summary>Active org/project of the session (<c>GET /api/v1/me</c>).</summary>
public sealed record MeResponse(
    [property: JsonPropertyName("org_slug")] string OrgSlug,
    [property: JsonPropertyName("org_name")] string OrgName,
    [property: JsonPropertyName("project_slug")] string ProjectSlug,
    [property: JsonPropertyName("project_name")] string ProjectName);

/// <summary>The session <c>POST /api/v1/auth/cli</c> hands back for a platform key.</summary>
public sealed record CliLoginResponse(
    [property: JsonPropertyName("org_id")] string OrgId,
    [property: JsonPropertyName("org_slug")] string OrgSlug,
    [property: JsonPropertyName("org_name")] string OrgName,
    [property: JsonPropertyName("project_id")] string ProjectId,
    [property: JsonPropertyName("project_slug")] string ProjectSlug,
    [property: JsonPropertyName("project_name")] string ProjectName,
    [property: JsonPropertyName("env")] string Env,
    [property: JsonPropertyName("access_token")] string AccessToken,
    [property: JsonPropertyName("expires_in")] int ExpiresIn,
    [property: JsonPropertyName("refresh_token")] string RefreshToken,
    [property: JsonPropertyName("issued_at")] DateTime IssuedAt);

/// <summary>The token pair <c>POST /api/v1/auth/refresh</c> answers with.</summary>
public sealed record TokenPairResponse(
    [property: JsonPropertyName("access_token")] string AccessToken,
    [property: JsonPropertyName("expires_in")] int ExpiresIn,
    [property: JsonPropertyName("token_type")] string TokenType,
    [property: JsonPropertyName("refresh_token")] string RefreshToken,
    [property: JsonPropertyName("issued_at")] DateTime IssuedAt);
