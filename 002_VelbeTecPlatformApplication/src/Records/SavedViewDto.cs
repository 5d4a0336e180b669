/*
 * Immutable record of a stored entity view: filters, sort, hidden columns, sharing flag, owner,
 * timestamps and colour.
 */
namespace VelbeTec.Platform.Application.Records;

public sealed record SavedViewDto(
    string Id,
    string Name,
    string EntityId,
    IReadOnlyList<QueryFilterDto> Filters,
    IReadOnlyList<QuerySortDto> Sort,
    IReadOnlyList<string> HiddenColumns,
    bool IsShared,
    string OwnerId,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    string Color);
