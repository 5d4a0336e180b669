namespace VelbeTec.Platform.Application.Players;

// operator configuration of a project's auth providers
public interface IPlayerAuthProvidersService
{
    // no clientSecret ever — ClientSecretSet only
    Task<IReadOnlyList<PlayerAuthProviderConfigDto>> ListAsync(string projectId, CancellationToken ct);
    // single-provider read; never returns the raw clientSecret
    Task<PlayerAuthProviderConfigDto> GetAsync(string projectId, string providerId, CancellationToken ct);
    // upserts one provider; the raw clientSecret is never returned. `operatorId` is the caller.
    Task<PlayerAuthProviderConfigDto> ConfigureAsync(string projectId, string providerId, PlayerAuthProviderUpdate req, string? operatorId, CancellationToken ct);
    // checks that the provider can be reached and reports the result
    Task<TestConnectionResultDto> TestConnectionAsync(string projectId, string providerId, TestConnectionRequest req, string? operatorId, CancellationToken ct);
}
