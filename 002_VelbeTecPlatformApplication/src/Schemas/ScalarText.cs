using System.Globalization;
using VelbeTec.Platform.Domain.Schemas;

namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// Converts string input into a field's typed value, driven by the field's storage <c>type</c>:
/// number-like, boolean, date, datetime and uuid types are parsed (invariant culture); text-like
/// types stay literal, and <c>json</c> keeps its text verbatim.
/// </summary>
public static class ScalarText
{
    /// <summary>
    /// Type names match exactly, including case. An unlisted type falls through to ParseTyped,
    /// which returns the string unchanged.
    /// </summary>
    private static bool IsTextLike(string type) => type is "text" or "longtext" or "email" or "url" or "enum";

    /// <param name="f">the resolved declared field</param>
    public static object? ParseForWrite(FieldDefinition f, string s)
    {
        if (IsTextLike(f.Type)) return s ?? string.Empty;
        // A JSON column accepts any non-empty JSON text as-is.
        if (f.Type == "json") return string.IsNullOrEmpty(s) ? null : s;
        // Whitespace-only input becomes null instead of failing, so "  " passes write validation
        // for an integer field.
        return string.IsNullOrWhiteSpace(s) ? null : ParseTyped(f.Type, s);
    }

    /// <summary>Best-effort conversion for a declared field driven by its <c>type</c>: text-like and
    /// json types echo the raw string, other types are parsed, and a value that doesn't parse is
    /// returned as the raw string a filter author typed.</summary>
    public static object? ParseForFilter(FieldDefinition f, string? raw)
    {
        if (raw is null) return null;
        if (IsTextLike(f.Type) || f.Type == "json") return raw;
        // Any parse failure returns the raw text, so the filter compares against the string as
        // typed.
        try { return ParseTyped(f.Type, raw); } catch { return raw; }
    }

    /// <summary>
    /// "1.5" fails as an integer, while a decimal accepts thousands separators such as "1,000". A
    /// datetime without an offset is read as UTC, and a date drops its time part.
    /// </summary>
    private static object ParseTyped(string type, string s) => type switch
    {
        "integer" => long.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture),
        "decimal" or "number" => decimal.Parse(s, NumberStyles.Number, CultureInfo.InvariantCulture),
        "boolean" => bool.Parse(s),
        "datetime" => DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal),
        "date" => DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.None).Date,
        "uuid" => Guid.Parse(s),
        _ => (object)s,
    };
}
