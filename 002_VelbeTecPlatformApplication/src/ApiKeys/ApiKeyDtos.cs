/*
 * Immutable records for API keys, the requests that create or rename them, the filter for listing
 * them, and entries in their activity log.
 */
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.ApiKeys;

// -----------------------------------------------------------------------------
// Platform API keys — application-layer DTOs.
// -----------------------------------------------------------------------------

public sealed record ApiKeyDto(
    string Id, string Name, string Type, string Env, string Prefix, string Status,
    DateTime CreatedAt, UserRefDto CreatedBy, DateTime? LastUsedAt,
    DateTime? RevokedAt, UserRefDto? RevokedBy, PendingStateDto? Pending);

/// <summary>
/// ApiKeyDto has no field for the secret, so this wrapper is how a secret is carried alongside a
/// key's metadata.
/// </summary>
public sealed record ApiKeyWithSecretDto(ApiKeyDto Key, string Secret);

/// <summary>
/// Env defaults to null when omitted.
/// </summary>
public sealed record ApiKeyCreateRequest(string Name, string Type, string? Env = null);

public sealed record ApiKeyRenameRequest(string Name);

/// <summary>
/// Limit defaults to PageLimit.Default, and every other field is nullable.
/// </summary>
public sealed record ApiKeysFilter(
    string? Status, string? Type, string? Q, string? Sort, string? Cursor, int Limit = PageLimit.Default);

public sealed record ApiKeyActivityEntryDto(
    string Id, DateTime At, UserRefDto Actor, string Verb, string KeyId, string KeyName);
