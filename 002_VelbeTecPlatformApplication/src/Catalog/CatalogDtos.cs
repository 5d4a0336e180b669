/*
 * Immutable records that carry catalog item analytics, list filters, bulk sync and delete
 * payloads, and integration state through JSON. Properties marked with JsonPropertyName keep a
 * fixed snake_case wire name, and the rest follow the serializer's configured naming.
 */
using System.Text.Json.Serialization;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Catalog;

public sealed record ItemAnalyticsDto(
    bool Empty,
    [property: JsonPropertyName("sold_30d")] int? Sold30d,
    MoneyDto Revenue,
    double? ConversionPct,
    double? RefundsPct,
    [property: JsonPropertyName("sales_series_30d")] IReadOnlyList<int> SalesSeries30d);

/// <summary>
/// Every filter string is nullable. Limit falls back to PageLimit.Default when a caller omits it.
/// </summary>
public sealed record CatalogItemFilter(
    string? Status, string? LinkState, string? Platform, string? Q,
    string? Sort, string? Cursor, int Limit = PageLimit.Default);

public sealed record BulkSyncRequest(IReadOnlyList<string> Ids, IReadOnlyList<string> Platforms);
public sealed record BulkDeleteRequest(IReadOnlyList<string> Ids);

/// <summary>
/// Metadata values are typed only as object and may be null, so readers must handle each entry's
/// runtime type.
/// </summary>
public sealed record IntegrationDto(
    [property: JsonPropertyName("platform_id")] string PlatformId,
    string Name,
    [property: JsonPropertyName("console_name")] string ConsoleName,
    [property: JsonPropertyName("console_url")] string ConsoleUrl,
    [property: JsonPropertyName("api_creates")] bool ApiCreates,
    [property: JsonPropertyName("is_connected")] bool IsConnected,
    [property: JsonPropertyName("connected_at")] DateTime? ConnectedAt,
    IReadOnlyDictionary<string, object?> Metadata,
    IntegrationSettingsDto Settings,
    [property: JsonPropertyName("last_sync_status")] string LastSyncStatus,
    [property: JsonPropertyName("last_sync_at")] DateTime? LastSyncAt,
    [property: JsonPropertyName("auto_sync_on_publish")] bool AutoSyncOnPublish);
