/*
 * Condensed item record for listings that reuses BundleRefDto for the bundles holding the item.
 */
using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Catalog;

/// <summary>
/// The property: target places the attribute on the generated property, so included_in_bundles
/// becomes the JSON key.
/// </summary>
public sealed record ItemSummaryDto(
    string Id,
    string Sku,
    string Name,
    string Status,
    string ImageUrl,
    string AccentColor,
    string LinkState,
    IReadOnlyList<string> MappedPlatforms,
    DateTime UpdatedAt,
    [property: JsonPropertyName("included_in_bundles")] IReadOnlyList<BundleRefDto> IncludedInBundles
);
