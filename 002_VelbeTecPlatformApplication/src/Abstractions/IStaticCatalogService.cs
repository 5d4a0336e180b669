using VelbeTec.Platform.Application.Analytics;
using VelbeTec.Platform.Application.Catalog;
using VelbeTec.Platform.Application.Schemas;

namespace VelbeTec.Platform.Application.Abstractions;

public interface IStaticCatalogService
{
    /// <summary>
    /// Takes no project or env, so these lists are the same for every tenant.
    /// </summary>
    Task<IReadOnlyList<PlatformDto>> ListPlatformsAsync(CancellationToken ct);

    /// <summary>
    /// Currencies come back as untyped objects, unlike the typed lists beside it.
    /// </summary>
    Task<IReadOnlyList<object>> ListCurrenciesAsync(CancellationToken ct);

    // Flat string list of event types.
    Task<IReadOnlyList<string>> ListEventTypesAsync(CancellationToken ct);

    // Analytics forwarder kinds.
    Task<IReadOnlyList<ForwarderKindDto>> ListForwarderKindsAsync(CancellationToken ct);

    // Field type catalog (e.g. for a column-type dropdown).
    Task<IReadOnlyList<FieldTypeDto>> ListFieldTypesAsync(CancellationToken ct);
}
