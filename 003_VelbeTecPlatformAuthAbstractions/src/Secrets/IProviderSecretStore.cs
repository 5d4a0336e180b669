namespace VelbeTec.Platform.Auth.Abstractions.Secrets;

/// <summary>
/// Object-storage abstraction for project-owned provider secrets — PEM blocks,
/// HMAC keys, OAuth client secrets. The auth service caches the non-secret parts
/// of every project's provider config in VelbeTec.Data.Provisioning; the secret
/// blobs live here, keyed by an opaque <c>secretRef</c> that the cache holds.
///
/// This boundary keeps the data service from ever taking on compliance liability
/// for raw key material — every reveal goes through the provider service.
/// </summary>
public interface IProviderSecretStore
{
    /// <summary>
    /// Persist <paramref name="value"/> for the field and return the opaque reference
    /// the caller stores in the project config. Implementations are free to use any
    /// scheme — blob path, vault key id, S3 prefix — as long as
    /// <c>(projectId, providerId, fieldKey)</c> is preserved on the reverse path.
    /// </summary>
    Task<string> StoreAsync(string projectId, string providerId, string fieldKey, string value, CancellationToken ct);

    /// <summary>
    /// Returns the secret value for a previously stored <paramref name="secretRef"/>.
    /// Throws <see cref="KeyNotFoundException"/> when the ref is unknown.
    /// </summary>
    Task<string> RevealAsync(string secretRef, CancellationToken ct);

    /// <summary>Idempotent delete — no-op when the ref does not exist.</summary>
    Task DeleteAsync(string secretRef, CancellationToken ct);
}
