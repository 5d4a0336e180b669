using System;

namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// Wire-string mappings for the query-vocabulary enums. Every surface that
/// speaks the :query/:bulk/:count JSON shapes parses the same small word list;
/// keeping the mapping in the Application layer is what stops that word list
/// being transcribed into each host.
/// </summary>
public static class QueryEnumExtensions
{
    /// <summary>Serialises a <see cref="QueryOp"/> to its snake_case wire string.</summary>
    public static string ToWire(this QueryOp v) => v switch
    {
        QueryOp.IsNull => "is_null",
        QueryOp.IsNotNull => "is_not_null",
        QueryOp.IsEmpty => "is_empty",
        QueryOp.IsNotEmpty => "is_not_empty",
        QueryOp.Eq => "eq",
        QueryOp.Neq => "neq",
        QueryOp.Contains => "contains",
        QueryOp.StartsWith => "starts_with",
        QueryOp.EndsWith => "ends_with",
        QueryOp.In => "in",
        QueryOp.Nin => "nin",
        QueryOp.Gt => "gt",
        QueryOp.Gte => "gte",
        QueryOp.Lt => "lt",
        QueryOp.Lte => "lte",
        QueryOp.Between => "between",
        QueryOp.CountEq => "count_eq",
        QueryOp.CountGt => "count_gt",
        QueryOp.CountGte => "count_gte",
        QueryOp.CountLt => "count_lt",
        QueryOp.CountLte => "count_lte",
        _ => throw new ArgumentOutOfRangeException(nameof(v), v, "Unknown query operator"),
    };

    /// <summary>Parses a wire string into a <see cref="QueryOp"/>. Unknown strings throw.</summary>
    public static QueryOp OpFromWire(string wire) => wire switch
    {
        "is_null" => QueryOp.IsNull,
        "is_not_null" => QueryOp.IsNotNull,
        "is_empty" => QueryOp.IsEmpty,
        "is_not_empty" => QueryOp.IsNotEmpty,
        "eq" => QueryOp.Eq,
        "neq" => QueryOp.Neq,
        "contains" => QueryOp.Contains,
        "starts_with" => QueryOp.StartsWith,
        "ends_with" => QueryOp.EndsWith,
        "in" => QueryOp.In,
        "nin" => QueryOp.Nin,
        "gt" => QueryOp.Gt,
        "gte" => QueryOp.Gte,
        "lt" => QueryOp.Lt,
        "lte" => QueryOp.Lte,
        "between" => QueryOp.Between,
        "count_eq" => QueryOp.CountEq,
        "count_gt" => QueryOp.CountGt,
        "count_gte" => QueryOp.CountGte,
        "count_lt" => QueryOp.CountLt,
        "count_lte" => QueryOp.CountLte,
        _ => throw new ArgumentOutOfRangeException(nameof(wire), wire, "Unknown query operator"),
    };

    /// <summary>Serialises a <see cref="QueryDir"/> to its wire string.</summary>
    public static string ToWire(this QueryDir v) => v switch
    {
        QueryDir.Asc => "asc",
        QueryDir.Desc => "desc",
        _ => throw new ArgumentOutOfRangeException(nameof(v), v, "Unknown sort direction"),
    };

    /// <summary>
    /// Parses a wire string into a <see cref="QueryDir"/>. Case-insensitive
    /// <c>desc</c>; anything else (absent, <c>asc</c>, junk) reads as
    /// ascending.
    /// </summary>
    public static QueryDir DirFromWire(string? wire) =>
        string.Equals(wire, "desc", StringComparison.OrdinalIgnoreCase) ? QueryDir.Desc : QueryDir.Asc;
}
