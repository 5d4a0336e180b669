using System.ComponentModel;

namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// The body of <c>POST /v1/t/&#123;table&#125;/records:deleteByFilter</c> - a
/// search-and-delete request. Filters follow the same declarative vocabulary
/// as <c>:query</c>.
/// </summary>
public sealed record DeleteByFilterRequest(
    [property: Description("Optional free-text search across the entity's searchable "
        + "fields; omit/null for no text search.")]
    string? Q,
    [property: Description("Structured filters, all AND-combined. Same shape and "
        + "operators as :query, but every clause must be index-servable — a clause the "
        + "index cannot serve is refused with 400 filter_not_pushable rather than "
        + "evaluated over a partial scan.")]
    IReadOnlyList<QueryFilterDto> Filters,
    [property: Description("Set true to authorise a match-everything delete. Required "
        + "when q and filters are both empty, otherwise the empty request is refused "
        + "with 400 delete_filter_required.")]
    bool? All = null);

/// <summary>Delete outcome: the deleted ids in deletion order.</summary>
public sealed record DeleteByFilterResultDto(
    [property: Description("Ids of the records deleted, in the order they were removed.")]
    IReadOnlyList<string> Ids,
    [property: Description("Number of records deleted.")]
    int Deleted);
