using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Players;

/// <summary>One third-party-auth provider's per-project storage config:
/// enabled flag, `connected` flag, connectivity state, redirect_uri, freeform
/// provider fields (client id plus whichever secret slots the provider needs),
/// the last connection test's time and result, and the last update time.</summary>
public sealed record PlayerAuthProviderConfigDto(
    string Id,
    bool Enabled,
    bool Connected,
    string Connectivity,
    [property: JsonPropertyName("redirect_uri")] string RedirectUri,
    IReadOnlyDictionary<string, object?> Fields,
    [property: JsonPropertyName("last_tested_at")] DateTime? LastTestedAt,
    [property: JsonPropertyName("last_test_result")] string? LastTestResult,
    [property: JsonPropertyName("updated_at")] DateTime UpdatedAt);

/// <summary>An upsert of one provider's config: an optional `enabled` flag and
/// the freeform provider settings in `Fields` (client id or secret slots).</summary>
public sealed record PlayerAuthProviderUpdate(bool? Enabled, Dictionary<string, object?> Fields);

/// <summary>One provider as a PUBLIC render sees it: its id, label, enabled
/// flag, connectivity and whether it is available — never its credentials,
/// client id, redirect URI or last test result.</summary>
public sealed record PlayerAuthProviderAvailabilityDto(
    string Id,
    string Label,
    bool Enabled,
    string Connectivity,
    bool Available);

/// <summary>The project a request resolved to: its id, slug and environment.</summary>
public sealed record ResolvedProjectDto(string Id, string Slug, string Env);

/// <summary>The resolved project (or `null` when none resolved) together with
/// the public-safe availability list of its auth providers.</summary>
public sealed record PlayerAuthProvidersProbeDto(
    ResolvedProjectDto? Project,
    IReadOnlyList<PlayerAuthProviderAvailabilityDto> Providers);
