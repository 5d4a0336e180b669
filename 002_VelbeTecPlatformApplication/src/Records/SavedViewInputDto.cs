/*
 * Immutable positional record carrying the full input for creating or replacing a saved view. The
 * property: target attaches each DescriptionAttribute to the generated property rather than the
 * constructor parameter, so the texts can be read by reflection.
 */
using System.ComponentModel;

namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// Name is the only non-nullable member and only Color has a default, so positional callers must
/// pass every other argument, even if null.
/// </summary>
public sealed record SavedViewInputDto(
    [property: Description("View name, at most 80 characters.")]
    string Name,
    [property: Description("Structured filters the view applies; omit/null for none.")]
    IReadOnlyList<QueryFilterDto>? Filters,
    [property: Description("Sort terms the view applies, in order; omit/null for the server default.")]
    IReadOnlyList<QuerySortDto>? Sort,
    [property: Description("Column names the view hides; omit/null for none.")]
    IReadOnlyList<string>? HiddenColumns,
    [property: Description("When true every project member sees the view; default false.")]
    bool? IsShared,
    [property: Description("Sidebar swatch as a 6-digit hex colour such as #3aa0ff; omitted on create defaults to #94928a, omitted on update keeps the stored colour.")]
    string? Color = null);
