namespace VelbeTec.Platform.Application.Common;

using System.Collections.Generic;
using System.Text.Json.Serialization;

/// <summary>
/// A page of query results plus its pagination metadata. Pagination metadata uses a canonical <c>page</c> object
/// plus an optional service-provided total estimate.
/// </summary>
public sealed record Page<T>(
    [property: JsonPropertyName("data")] IReadOnlyList<T> Data,
    [property: JsonPropertyName("page")] PageInfo PageInfo,
    [property: JsonPropertyName("total_estimate")] long? TotalEstimate = null) {
    /// <summary>
    /// Derives the third PageInfo argument from cursorNext: a null next cursor marks the last page.
    /// </summary>
    public Page(IReadOnlyList<T> data, string? cursorNext, string? cursorPrev = null, long? totalEstimate = null)
        : this(data, new PageInfo(cursorNext, cursorPrev, cursorNext is not null), totalEstimate) { }
}
