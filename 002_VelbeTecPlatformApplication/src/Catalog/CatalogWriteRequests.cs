using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Catalog;

/// <summary>
/// Body for POST /applications/{appId}/items.
/// </summary>
public sealed record ItemCreateRequest(
    string Sku,
    string Name,
    string? Description,
    string? Status,
    [property: JsonPropertyName("product_type")] string? ProductType,
    string? ImageUploadId,
    string? AccentColor,
    IReadOnlyDictionary<string, LocalizedContentDto>? Localizations,
    IReadOnlyList<BundleEntryDto>? BundleContents,
    IReadOnlyDictionary<string, MappingInputDto>? Mappings);

/// <summary>
/// Body for PATCH /items/{itemId}. Every field null means "don't touch";
/// supplying a value replaces that aspect of the item entirely. Mappings and
/// localizations are whole-collection replacements, not per-platform upserts.
/// </summary>
public sealed record ItemPatchRequest(
    string? Sku,
    string? Name,
    string? Description,
    string? Status,
    [property: JsonPropertyName("product_type")] string? ProductType,
    string? ImageUploadId,
    string? AccentColor,
    IReadOnlyDictionary<string, LocalizedContentDto>? Localizations,
    IReadOnlyList<BundleEntryDto>? BundleContents,
    IReadOnlyDictionary<string, MappingInputDto>? Mappings);

/// <summary>
/// Body for copying an item under a new name or SKU. Both overrides are nullable, unlike the
/// required Sku and Name on ItemCreateRequest, so a request may omit either or both.
/// </summary>
public sealed record DuplicateItemRequest(string? NameOverride, string? SkuOverride);

/// <summary>Returned from POST /items — the created item plus per-platform connection guidance.</summary>
public sealed record CatalogItemCreatedDto(
    ItemDto Item,
    [property: JsonPropertyName("connected_platforms")] IReadOnlyList<string> ConnectedPlatforms,
    [property: JsonPropertyName("unconnected_platforms")] IReadOnlyList<string> UnconnectedPlatforms,
    [property: JsonPropertyName("next_steps")] IReadOnlyList<string> NextSteps);
