/*
 * Reference to a bundle by its id, SKU and name.
 */
namespace VelbeTec.Platform.Application.Catalog;

public sealed record BundleRefDto(
    string Id,
    string Sku,
    string Name
);
