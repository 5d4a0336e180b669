/*
 * Holds storefront list-query options, with cursor paging whose Limit defaults to
 * PageLimit.Default.
 */
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Storefronts;

public sealed record StorefrontsFilter(
    string? Status,
    string? Audience,
    bool IncludeDeleted,
    string? ContainsItemId,
    string? Q,
    string? Sort,
    string? Cursor,
    int Limit = PageLimit.Default);
