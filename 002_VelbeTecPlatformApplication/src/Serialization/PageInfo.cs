using System.Text.Json.Serialization;

namespace VelbeTec.Platform.Application.Serialization;

/// <summary>
/// Cursor-LIST pagination info.
/// </summary>
public sealed record PageInfo(
    [property: JsonPropertyName("cursor_next")] string? CursorNext,
    [property: JsonPropertyName("cursor_prev")] string? CursorPrev,
    [property: JsonPropertyName("has_more")] bool HasMore);
