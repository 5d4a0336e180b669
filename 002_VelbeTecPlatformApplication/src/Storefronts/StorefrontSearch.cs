namespace VelbeTec.Platform.Application.Storefronts;

/// <summary>
/// Caller-facing filter for storefront listing.
/// </summary>
public sealed record StorefrontSearch(
    bool IncludeDeleted,
    string Q,
    string Sort,
    int Offset,
    int Take);
