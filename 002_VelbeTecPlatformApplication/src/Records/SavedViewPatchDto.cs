/*
 * Immutable record for partial updates to a saved view, with the same fields as the create input.
 * The property: target places each DescriptionAttribute on the generated property, so reflection
 * can read the text.
 */
using System.ComponentModel;

namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// Every parameter defaults to null, so new SavedViewPatchDto() is a valid empty patch. A null
/// argument cannot be told apart from an omitted one, so this record cannot express clearing a
/// member to null.
/// </summary>
public sealed record SavedViewPatchDto(
    [property: Description("New view name, at most 80 characters; omit to keep the stored name.")]
    string? Name = null,
    [property: Description("Structured filters the view applies; omit to keep the stored filters.")]
    IReadOnlyList<QueryFilterDto>? Filters = null,
    [property: Description("Sort terms the view applies, in order; omit to keep the stored sort.")]
    IReadOnlyList<QuerySortDto>? Sort = null,
    [property: Description("Column names the view hides; omit to keep the stored list.")]
    IReadOnlyList<string>? HiddenColumns = null,
    [property: Description("When true every project member sees the view; omit to keep the stored flag.")]
    bool? IsShared = null,
    [property: Description("Sidebar swatch as a 6-digit hex colour such as #3aa0ff; omit to keep the stored colour.")]
    string? Color = null);
