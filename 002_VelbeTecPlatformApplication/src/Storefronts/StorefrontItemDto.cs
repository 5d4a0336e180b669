using System.ComponentModel;

namespace VelbeTec.Platform.Application.Storefronts;

/// <summary>
/// A catalog item placed within a storefront, together with its display
/// position.
/// </summary>
public sealed record StorefrontItemDto(
    [property: Description("Catalog item id (itm_…) to include in the storefront.")]
    string ItemId,
    [property: Description("0-based display position within the storefront.")]
    int Position);
