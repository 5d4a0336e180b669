namespace VelbeTec.Platform.Application.Abstractions;

// API-side sealed values live in secret-vault rows: one vault per project; the
// mechanism table and key wrapping both live on the adapter side.
public interface ISecretVault
{
    /// <summary>Seals <paramref name="plaintext"/> under the storage key (project, env, name); returns the opaque ref.</summary>
    Task<string> WriteAsync(SecretRef key, string plaintext, CancellationToken ct);
    /// <summary>
    /// Takes the opaque ref returned by WriteAsync, not the (project, env, name) SecretRef. The
    /// result is nullable.
    /// </summary>
    Task<string?> ReadAsync(string secretRef, CancellationToken ct);
    Task DeleteAsync(string secretRef, CancellationToken ct);
    /// <summary>
    /// Health probe that takes no ref.
    /// </summary>
    Task<bool> PingAsync(CancellationToken ct);
}

// Store-side boundary for vault catalog entries (the {secretRef → vault definition}
// mapping). Callers that need the raw find route never trigger a decrypt.
public interface IVaultEntryStore
{
    /// <summary>
    /// Nullable result. A lookup here reads only the catalog entry.
    /// </summary>
    Task<Domain.Catalog.VaultEntry?> FindAsync(string secretRef, CancellationToken ct);
    Task AddAsync(Domain.Catalog.VaultEntry entry, CancellationToken ct);
    /// <summary>
    /// Returns whether an entry was removed, rather than throwing when none exists.
    /// </summary>
    Task<bool> RemoveAsync(string secretRef, CancellationToken ct);
    /// <summary>Removes every entry under the (project,env) scope prefix.</summary>
    Task<int> DeleteEnvAsync(string projectId, string env, CancellationToken ct);
}
