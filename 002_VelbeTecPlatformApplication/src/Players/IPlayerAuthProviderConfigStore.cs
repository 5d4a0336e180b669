/*
 * Stores auth provider configurations for each project, looked up by project id and provider id.
 */
using VelbeTec.Platform.Domain.Players;

namespace VelbeTec.Platform.Application.Players;

public interface IPlayerAuthProviderConfigStore
{
    Task<IReadOnlyList<PlayerAuthProviderConfig>> ListAsync(string projectId, CancellationToken ct);
    Task<PlayerAuthProviderConfig> FindAsync(string projectId, string providerId, CancellationToken ct);
    Task AddAsync(PlayerAuthProviderConfig config, CancellationToken ct);
    /// <summary>
    /// Add returns nothing, while Update reports through its bool whether the stored config was
    /// updated.
    /// </summary>
    Task<bool> UpdateAsync(PlayerAuthProviderConfig config, CancellationToken ct);
}
