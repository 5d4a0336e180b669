using VelbeTec.Platform.Domain.Catalog;

namespace VelbeTec.Platform.Application.Catalog;

/// <summary>
/// One remote platform's client.
/// </summary>
public interface IPlatformStoreClient
{
    /// <summary>
    /// Stable identifier matching <see cref="Integration.PlatformId"/>.
    /// </summary>
    string PlatformId { get; }

    /// <summary>
    /// Validates a prospective credential set against the remote service.
    /// </summary>
    Task<ConnectResult> HealthCheckAsync(IntegrationCredentialsBase creds,
        IReadOnlyDictionary<string, object?> metadataIn, CancellationToken ct);

    /// <summary>
    /// Exact-SKU lookup.
    /// </summary>
    Task<RemoteProductLookup> ResolveProductAsync(IntegrationCredentialsBase creds,
        IReadOnlyDictionary<string, object?> metadata, string sku, CancellationToken ct);

    /// <summary>
    /// Streams every remote product.
    /// </summary>
    IAsyncEnumerable<RemoteProduct> ListAllProductsAsync(IntegrationCredentialsBase creds,
        IReadOnlyDictionary<string, object?> metadata, CancellationToken ct);
}
