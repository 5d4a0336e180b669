/*
 * Maps a paged JSON response, with the items under "data", cursor details under "page" and an
 * optional total estimate.
 */
namespace VelbeTec.Platform.Cli.Client;

using System.Text.Json.Serialization;

/// <summary>
/// Both cursors are nullable strings, so callers must handle a missing cursor.
/// </summary>
public sealed record CliPageInfo(
    [property: JsonPropertyName("cursor_next")]
    string? CursorNext,

    [property: JsonPropertyName("cursor_prev")]
    string? CursorPrev,

    [property: JsonPropertyName("has_more")]
    bool HasMore
);

public sealed record CliPage<T>(
    [property: JsonPropertyName("data")]
    T[] Data,

    [property: JsonPropertyName("page")]
    CliPageInfo Page,

    [property: JsonPropertyName("total_estimate")]
    long? TotalEstimate
);
