/*
 * Declares per-project integrations addressed by platformId: list, get, patch, connect and
 * disconnect. Every call except ListAsync returns one IntegrationDto, and no member takes an
 * environment.
 */
using VelbeTec.Platform.Application.Catalog;

namespace VelbeTec.Platform.Application.Abstractions;

public interface IIntegrationsService
{
    Task<IReadOnlyList<IntegrationDto>> ListAsync(string projectId, CancellationToken ct);
    Task<IntegrationDto> GetAsync(string projectId, string platformId, CancellationToken ct);
    Task<IntegrationDto> PatchAsync(string projectId, string platformId, IntegrationPatchRequest req, CancellationToken ct);
    Task<IntegrationDto> ConnectAsync(string projectId, string platformId, IntegrationConnectRequest req, CancellationToken ct);
    /// <summary>
    /// DisconnectAsync takes no request body, unlike ConnectAsync and PatchAsync.
    /// </summary>
    Task<IntegrationDto> DisconnectAsync(string projectId, string platformId, CancellationToken ct);
}
