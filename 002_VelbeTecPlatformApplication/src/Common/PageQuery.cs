/*
 * Carries inbound cursor and limit values, checks a limit against a cap, and converts a
 * non-negative integer offset to an opaque base64 token and back.
 */
namespace VelbeTec.Platform.Application.Common;

using VelbeTec.Platform.Domain;

/// <summary>Inbound pagination parameters. The cursor is an opaque token.</summary>
public sealed record PageQuery(string? Cursor = null, int Limit = PageLimit.Default);

/// <summary>Pagination defaults and hard cap.</summary>
public static class PageLimit {
    public const int Default = 50;
    public const int Max = 200;

    /// <summary>
    /// Accepts 1 through max inclusive and returns the value unchanged; with the default cap, 250
    /// throws instead of being clamped to 200.
    /// </summary>
    public static int Resolve(int limit, int max = Max) {
        if (limit < 1 || limit > max) throw DomainException.LimitOutOfRange(limit, max);
        return limit;
    }
}

/// <summary>
/// Offset cursor helpers for concrete adapters. The offset is deliberately opaque to clients.
/// </summary>
internal static class OffsetCursor {
    /// <summary>
    /// Produces base64 of UTF-8 JSON such as {"o":100}, the exact shape Decode expects.
    /// </summary>
    public static string Encode(int offset) =>
        Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("{\"o\":" + offset + "}"));

    public static int Decode(string? cursor) {
        // A null or empty cursor starts at offset 0, the first page.
        if (string.IsNullOrEmpty(cursor)) return 0;
        try {
            var json = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(cursor));
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            var root = doc.RootElement;
            // Bad base64, invalid JSON, a missing "o", a non-int32 value or a negative offset all
            // end in the same "cursor" validation error below.
            if (root.TryGetProperty("o", out var element) && element.TryGetInt32(out var offset) && offset >= 0) return offset;
        } catch { }
        throw DomainException.Validation(new Dictionary<string, string[]>(StringComparer.Ordinal) {
            ["cursor"] = ["The pagination cursor is malformed. Omit it to start from the first page, or pass the `next` token returned by a previous page verbatim."],
        });
    }
}
