/*
 * Timeline markers pair a kind and timestamp with an optional label and an optional
 * route-and-parameters target.
 */
namespace VelbeTec.Platform.Application.Analytics;

public sealed record AnalyticsTimelineMarker(
    string Kind,
    DateTime At,
    string? Label,
    TimelineTargetDto? Target);

public sealed record TimelineTargetDto(string? Route, Dictionary<string, object>? Params);
