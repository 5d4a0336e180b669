using System.ComponentModel;
using System.Text.Json.Serialization;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Records;

/// <param name="Q">Optional free-text search across the entity's searchable fields; omit/null for no text search.</param>
/// <param name="Filters">Structured filters, all AND-combined; omit/null for no filtering.</param>
/// <param name="Sort">Ordered list of sort terms (applied in order); omit/null for the server default order.</param>
/// <param name="HiddenColumns">Field names to exclude from each returned record to trim the payload; omit/null returns all fields.</param>
/// <param name="Cursor">Opaque pagination cursor from a previous page; omit/null starts at the first page.</param>
/// <param name="Limit">Maximum number of records to return (page size). Default 50.</param>
public sealed record QueryRequestDto(
    [property: Description("Optional free-text search across the entity's searchable fields; omit/null for no text search.")] string? Q,
    [property: Description("Structured filters, all AND-combined; omit/null for no filtering.")] IReadOnlyList<QueryFilterDto>? Filters,
    [property: Description("Ordered list of sort terms (applied in order); omit/null for the server default order.")] IReadOnlyList<QuerySortDto>? Sort,
    [property: Description("Field names to exclude from each returned record to trim the payload; omit/null returns all fields.")] IReadOnlyList<string>? HiddenColumns,
    [property: Description("Opaque pagination cursor from a previous page; omit/null starts at the first page.")] string? Cursor,
    [property: Description("Maximum number of records to return (page size). Default 50.")] int Limit = PageLimit.Default)
{
    /// <summary>
    /// System.Text.Json puts any request property that matches no member here instead of dropping
    /// it, with each value held as a JsonElement. It stays null when every key is recognised. On
    /// serialisation the entries are written back as top-level properties. Removing the attribute
    /// would make unknown keys vanish without a trace.
    /// </summary>
    [JsonExtensionData]
    public Dictionary<string, object?>? UnknownKeys { get; init; }
}

/// <param name="ChildIds">Child record IDs to replace the parent's relation-link set with.</param>
public sealed record LinkSetDto(
    IReadOnlyList<string> ChildIds);

/// <param name="ChildIds">Child record IDs to link.</param>
/// <param name="Positions">Optional per-link zero-based positions, parallel to <paramref name="ChildIds"/>.</param>
public sealed record AddLinksRequest(
    IReadOnlyList<string> ChildIds,
    IReadOnlyList<int>? Positions);

/// <param name="Order">The ordered list of child record IDs for the parent's link set.</param>
public sealed record ReorderRequest(
    IReadOnlyList<string> Order);

/// <param name="RecordId">The parent record whose relation-link set is replaced (snake_case on wire: <c>record_id</c>).</param>
/// <param name="ChildIds">The child record IDs to replace that parent's link set with (<c>child_ids</c>).</param>
/// <param name="Positions">Optional zero-based positions parallel to <paramref name="ChildIds"/> (<c>positions</c>).</param>
public sealed record BulkRelationLinkItem(
    [property: JsonPropertyName("record_id")] string RecordId,
    [property: JsonPropertyName("child_ids")] IReadOnlyList<string> ChildIds,
    [property: JsonPropertyName("positions")] IReadOnlyList<int>? Positions = null);

/// <param name="Items">The relation-link replacements to apply.</param>
/// <param name="DefaultChildIds">Optional child record IDs shared by the items.</param>
public sealed record BulkAddRelationLinksRequest(
    IReadOnlyList<BulkRelationLinkItem> Items,
    IReadOnlyList<string>? DefaultChildIds = null);

/// <param name="Applied">One entry per applied target — the target's record ID and its relation-link count.</param>
public sealed record BulkAddRelationLinksResultDto(
    IReadOnlyList<BulkAddRelationLinksRowResult> Applied);

/// <summary>
/// One row per target in BulkAddRelationLinksResultDto.Applied, giving the target's record ID and
/// its relation-link count. Unlike BulkRelationLinkItem, these properties carry no
/// JsonPropertyName, so their wire names come from the serializer options, not snake_case
/// attributes.
/// </summary>
public sealed record BulkAddRelationLinksRowResult(
    string RecordId,
    int Count);
