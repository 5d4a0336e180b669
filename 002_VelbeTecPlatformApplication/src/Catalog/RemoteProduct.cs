using VelbeTec.Platform.Domain.Catalog;

namespace VelbeTec.Platform.Application.Catalog;

/// <summary>
/// Result of checking one local SKU against a platform store. We build no import flow, so all
/// the transport gives the editor is whether the store knows the SKU — existence is the only
/// alignment signal there is, and it is only useful as a hint that a connection mapping may
/// belong there.
/// </summary>
/// <param name="Found"><c>true</c> when the store carries the SKU.</param>
public sealed record RemoteProductLookup(
    bool Found,
    RemoteProduct? Product,
    MappingError? Error);

/// <summary>
/// A product as a store reports it, in that store's own vocabulary — the same
/// <c>LocalizedContentDto</c> shape the WIRE protocol uses. A local editor may compare against
/// this to say whether it still agrees with the store; it never writes it back.
/// </summary>
public sealed record RemoteProduct(
    string Sku,
    /// <summary>The store's own lifecycle word (one word per store). May be empty.</summary>
    string? PlatformState,
    /// <summary>
    /// The store's own item type for a transient, or "INAPP" for a durable; empty when the
    /// store didn't say.
    /// </summary>
    string? PlatformProductType,
    Dictionary<string, LocalizedContentDto> Localizations,
    MappingFlagsDto? Flags);
