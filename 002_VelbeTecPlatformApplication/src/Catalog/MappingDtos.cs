using System.Text.Json.Serialization;
using VelbeTec.Platform.Domain.Catalog;

namespace VelbeTec.Platform.Application.Catalog;

/// <summary>Per-locale display text of an item or a store mapping.</summary>
public sealed record LocalizedContentDto(
    string Name,
    string? Description);

/// <summary>Store flags of a mapping; the nullable ones are null where the store has no such flag.</summary>
public sealed record MappingFlagsDto(
    [property: JsonPropertyName("available_territories")] IReadOnlyList<string> AvailableTerritories,
    [property: JsonPropertyName("available_in_all_territories")] bool? AvailableInAllTerritories,
    [property: JsonPropertyName("family_sharable")] bool? FamilySharable,
    [property: JsonPropertyName("content_hosting")] bool? ContentHosting);

/// <summary>An item's mapping to one platform store, with its sync state.</summary>
public sealed record MappingDto(
    [property: JsonPropertyName("platform_id")] string PlatformId,
    string Sku,
    [property: JsonPropertyName("sync_status")] string SyncStatus,
    IReadOnlyDictionary<string, LocalizedContentDto> Localizations,
    MappingFlagsDto Flags,
    [property: JsonPropertyName("last_sync_attempted_at")] DateTime? LastSyncAttemptedAt,
    [property: JsonPropertyName("last_sync_succeeded_at")] DateTime? LastSyncSucceededAt,
    [property: JsonPropertyName("platform_state")] string? PlatformState,
    [property: JsonPropertyName("platform_product_type")] string? PlatformProductType,
    MappingError? Error);

/// <summary>Write shape of one platform mapping in an item create or patch; null means "not supplied".</summary>
public sealed record MappingInputDto(
    string Sku,
    IReadOnlyDictionary<string, LocalizedContentDto>? Localizations,
    MappingFlagsDto? Flags);
