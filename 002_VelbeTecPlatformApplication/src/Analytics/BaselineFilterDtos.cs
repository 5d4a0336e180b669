/*
 * Immutable records describing a baseline query filter, defaulting to a 24h window compared with
 * previous_period, and a named baseline with an optional payload.
 */
namespace VelbeTec.Platform.Application.Analytics;

public sealed record BaselineFilter(
    string Window = "24h",
    string Compare = "previous_period",
    string? Platform = null,
    string? Region = null,
    string? Country = null);

public sealed record BaselineEnvelopeDto(
    string Baseline,
    Dictionary<string, object>? Payload);
