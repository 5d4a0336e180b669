using VelbeTec.Platform.Domain.ApiKeys;

namespace VelbeTec.Platform.Application.ApiKeys;

/// <summary>
/// Only SearchAsync, ListForActivityAsync, FindAsync and CountActiveAsync are scoped by project and
/// env. FindByIdAsync, ListBySecretHashAsync, ListNonActiveIdsAsync and TouchLastUsedAsync work
/// across every project.
/// </summary>
public interface IApiKeyStore
{
    /// <summary>
    /// Filtered+paginated read for a PROJECT-scoped list surface (<c>GET
    /// /keys</c>): <paramref name="projectId"/> is the caller's own project,
    /// <paramref name="env"/> the validated requested environment.
    /// </summary>
    Task<IReadOnlyList<ApiKey>> SearchAsync(string projectId, string env, ApiKeySearch search, CancellationToken ct);

    /// <summary>
    /// UNFILTERED read: every key of one project+env, regardless of status.
    /// </summary>
    Task<IReadOnlyList<ApiKey>> ListForActivityAsync(string projectId, string env, CancellationToken ct);

    /// <summary>A key's metadata, given the caller's <em>server-derived</em> project ID and requested environment.</summary>
    Task<ApiKey> FindAsync(string projectId, string env, string keyId, CancellationToken ct);

    /// <summary>
    /// Cross-project key fetch by id ALONE.
    /// </summary>
    Task<ApiKey> FindByIdAsync(string keyId, CancellationToken ct);

    /// <summary>
    /// Every api-keys document with a matching <c>secret_hash</c>, regardless
    /// of status or environment.
    /// </summary>
    Task<IReadOnlyList<ApiKey>> ListBySecretHashAsync(string secretHash, CancellationToken ct);

    /// <summary>
    /// Count of ACTIVE keys of this project + environment.
    /// </summary>
    Task<int> CountActiveAsync(string projectId, string env, CancellationToken ct);

    /// <summary>
    /// Ids of every non-active key.
    /// </summary>
    Task<IReadOnlyList<string>> ListNonActiveIdsAsync(CancellationToken ct);

    /// <summary>
    /// Inserts a new key document; replacing an existing one goes through UpdateAsync.
    /// </summary>
    Task AddAsync(ApiKey key, CancellationToken ct);

    /// <summary>
    /// Persists a key's whole metadata document, replacing any existing one.
    /// </summary>
    Task UpdateAsync(ApiKey key, CancellationToken ct);

    /// <summary>
    /// Best-effort <c>last_used_at</c> stamp.
    /// </summary>
    Task TouchLastUsedAsync(string keyId, DateTime usedAt, CancellationToken ct);

    /// <summary>
    /// Takes the whole key rather than an id, so the caller must load it first, for example through
    /// FindAsync or FindByIdAsync.
    /// </summary>
    Task DeleteAsync(ApiKey key, CancellationToken ct);
}
