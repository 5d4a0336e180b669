using System.ComponentModel;
using System.Text.Json.Serialization;
using VelbeTec.Platform.Application.Schemas;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Records;

/// <param name="FieldWireIds">Field names mapped to wire ids.</param>
public sealed record DataTableDto(string EntityId, string Name, string Description, bool Singleton, int RowCount, DateTime UpdatedAt, string? Read = null, EntityAclDto? Acl = null, string? OwnedBy = null, IReadOnlyList<string>? UniqueFields = null, IReadOnlyList<string>? PrimaryFields = null, int WireId = 0, IReadOnlyDictionary<string, int>? FieldWireIds = null);

/// <summary>
/// Paging and search options for listing rows. Q, Sort, ViewId and Cursor are nullable, so null
/// stands for "not supplied". Limit falls back to 50 only when a caller omits it. The record
/// applies no bound of its own, so zero, a negative value or a very large one passes through
/// unchanged to whatever reads it. As a record it compares by value: two filters with the same five
/// values are equal.
/// </summary>
public sealed record RecordsFilter(string? Q, string? Sort, string? ViewId, string? Cursor, int Limit = PageLimit.Default);

/// <param name="Field">Field to filter on: a declared field name, a system column (id,
/// created_at, updated_at), or a dot-separated path into an inclusion part such as
/// 'Profile.Level'. On a path every segment but the last must name an inclusion
/// field and the last must name a field the referenced part declares; names match
/// exactly, the path is at most 8 segments, and a path that lands on no declared
/// field is refused with validation_failed rather than ignored. A declared field
/// whose own name contains a dot resolves first. A segment whose cardinality is
/// many is existential - the clause holds when SOME element satisfies it, so neq on
/// such a path finds rows holding an element that differs, not rows holding none
/// that match.</param>
/// <param name="Op">Filter operator (e.g. eq, neq, contains, gt, lt, between, in, is_null, count_gt).</param>
/// <param name="Value">Comparison value. For 'in'/'nin' pass an array — elements are matched by their text form, so [7,99] and ["7","99"] name the same values, and an element with no text form (null, a nested array, an object) is skipped rather than rejected, which makes an all-skipped 'in' match nothing and the same 'nin' match everything. For 'between' this is the LOWER bound; ignored by is_null/is_not_null/is_empty/is_not_empty.</param>
/// <param name="Value2">Upper bound for the 'between' operator; unused by other operators. Required with 'between': a 'between' missing value2 (or value) is refused 422 validation_failed naming the missing key, never answered with an empty page; use gte/lte for a one-sided range.</param>
public sealed record QueryFilterDto([property: Description("Field to filter on: a declared field name, a system column (id, created_at, updated_at), or a dot-separated path into an inclusion part such as 'Profile.Level'. On a path every segment but the last must name an inclusion field and the last must name a field the referenced part declares; names match exactly, the path is at most 8 segments, and a path that lands on no declared field is refused with validation_failed rather than ignored. A declared field whose own name contains a dot resolves first. A segment whose cardinality is many is existential - the clause holds when SOME element satisfies it, so neq on such a path finds rows holding an element that differs, not rows holding none that match.")] string? Field, [property: Description("Filter operator (e.g. eq, neq, contains, gt, lt, between, in, is_null, count_gt).")] QueryOp Op, [property: Description("Comparison value. For 'in'/'nin' pass an array — elements are matched by their text form, so [7,99] and [\"7\",\"99\"] name the same values, and an element with no text form (null, a nested array, an object) is skipped rather than rejected, which makes an all-skipped 'in' match nothing and the same 'nin' match everything. For 'between' this is the LOWER bound; ignored by is_null/is_not_null/is_empty/is_not_empty.")] object? Value, [property: Description("Upper bound for the 'between' operator; unused by other operators. Required with 'between': a 'between' missing value2 (or value) is refused 422 validation_failed naming the missing key, never answered with an empty page; use gte/lte for a one-sided range.")] object? Value2);

/// <param name="Dir">Sort direction: asc | desc. Required - a term without it is refused 422 validation_failed, never sorted ascending by default. The key is 'dir'; a term carrying any other key (for example 'direction' or 'order') is refused the same way.</param>
public sealed record QuerySortDto([property: Description("Field name to sort by.")] string? Field, [property: Description("Sort direction: asc | desc. Required - a term without it is refused 422 validation_failed, never sorted ascending by default. The key is 'dir'; a term carrying any other key (for example 'direction' or 'order') is refused the same way.")] QueryDir? Dir)
{
    /// <summary>Carries every key present that is neither 'field' nor 'dir', so validation can refuse it naming the key rather than the rule silently losing the field or direction under a typed key — the same fail a take/skip key would otherwise get by default.</summary>
    [JsonExtensionData]
    public Dictionary<string, object?>? UnknownKeys { get; init; }
}
