/*
 * Ingestion request shapes: a single event with optional channel, event time and payload, or a
 * batch wrapping a read-only list of such events.
 */
namespace VelbeTec.Platform.Application.Analytics;

public sealed record IngestEventRequest(
    string Type,
    string? Channel,
    DateTime? EventTime,
    Dictionary<string, object>? Payload);

public sealed record IngestEventsRequest(IReadOnlyList<IngestEventRequest> Events);
