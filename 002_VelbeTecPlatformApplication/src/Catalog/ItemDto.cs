/*
 * Full catalog item record that nests its own bundle contents as BundleEntryDto entries and the
 * bundles containing it as BundleRefDto references, alongside localizations, platform mappings and
 * audit timestamps and users.
 */
using VelbeTec.Platform.Application.Common;
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Catalog;

/// <summary>
/// JsonPropertyName fixes product_type and included_in_bundles as the JSON keys, regardless of any
/// naming policy.
/// </summary>
public sealed record ItemDto(
    string Id,
    string Sku,
    string Name,
    string Description,
    string Status,
    [property: JsonPropertyName("product_type")] string ProductType,
    string ImageUrl,
    string AccentColor,
    IReadOnlyDictionary<string, LocalizedContentDto> Localizations,
    IReadOnlyList<BundleEntryDto> BundleContents,
    [property: JsonPropertyName("included_in_bundles")] IReadOnlyList<BundleRefDto> IncludedInBundles,
    IReadOnlyDictionary<string, MappingDto> Mappings,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    UserRefDto CreatedBy,
    UserRefDto UpdatedBy
);
