/*
 * Sort and filter operator enums for records queries. Each is bound to JsonStringEnumConverter, so
 * values travel as the strings in their attributes rather than as numbers.
 */
namespace VelbeTec.Platform.Application.Records;

using System.Text.Json.Serialization;

/// <summary>Sort direction of a records query.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<QueryDir>))]
public enum QueryDir
{
    /// <summary>
    /// Serialised as "asc" or "desc". The attribute sets the wire spelling, not the member name, so
    /// renaming a member leaves the JSON unchanged.
    /// </summary>
    [JsonStringEnumMemberName("asc")] Asc,
    [JsonStringEnumMemberName("desc")] Desc
}

/// <summary>Filter operator of a records query.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<QueryOp>))]
public enum QueryOp
{
    /// <summary>
    /// Changing any attribute string here changes the JSON contract for every query that uses that
    /// operator.
    /// </summary>
    [JsonStringEnumMemberName("is_null")] IsNull,
    [JsonStringEnumMemberName("is_not_null")] IsNotNull,
    [JsonStringEnumMemberName("is_empty")] IsEmpty,
    [JsonStringEnumMemberName("is_not_empty")] IsNotEmpty,
    [JsonStringEnumMemberName("eq")] Eq,
    [JsonStringEnumMemberName("neq")] Neq,
    [JsonStringEnumMemberName("contains")] Contains,
    [JsonStringEnumMemberName("starts_with")] StartsWith,
    [JsonStringEnumMemberName("ends_with")] EndsWith,
    [JsonStringEnumMemberName("in")] In,
    [JsonStringEnumMemberName("nin")] Nin,
    [JsonStringEnumMemberName("gt")] Gt,
    [JsonStringEnumMemberName("gte")] Gte,
    [JsonStringEnumMemberName("lt")] Lt,
    [JsonStringEnumMemberName("lte")] Lte,
    [JsonStringEnumMemberName("between")] Between,
    [JsonStringEnumMemberName("count_eq")] CountEq,
    [JsonStringEnumMemberName("count_gt")] CountGt,
    [JsonStringEnumMemberName("count_gte")] CountGte,
    [JsonStringEnumMemberName("count_lt")] CountLt,
    [JsonStringEnumMemberName("count_lte")] CountLte
}
