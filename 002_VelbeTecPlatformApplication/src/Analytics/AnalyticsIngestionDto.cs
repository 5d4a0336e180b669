namespace VelbeTec.Platform.Application.Analytics;

/// <summary>Ingestion queue observations. Null LagSeconds = no-data, never "0 seconds".</summary>
public sealed record AnalyticsIngestionDto(
    int? LagSeconds,
    DateTime MeasuredAt,
    int SampleCount);
