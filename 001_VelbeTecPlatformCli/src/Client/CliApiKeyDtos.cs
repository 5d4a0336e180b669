using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Cli.Client;

/// <summary>One API key; the secret is never part of it.</summary>
public sealed record CliApiKeyDto(
    [property: JsonPropertyName("id")] string Id,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("type")] string Type,
    [property: JsonPropertyName("env")] string Env,
    [property: JsonPropertyName("prefix")] string Prefix,
    [property: JsonPropertyName("status")] string Status,
    [property: JsonPropertyName("created_at")] DateTime CreatedAt,
    [property: JsonPropertyName("last_used_at")] DateTime? LastUsedAt,
    [property: JsonPropertyName("revoked_at")] DateTime? RevokedAt);

/// <summary>A created or rotated key with its secret, shown once.</summary>
public sealed record CliApiKeyWithSecretDto(
    [property: JsonPropertyName("key")] CliApiKeyDto Key,
    [property: JsonPropertyName("secret")] string Secret);

public sealed record CliApiKeyCreateBody(
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("type")] string Type);
