namespace VelbeTec.Platform.Application.Analytics;

/// <summary>Pulse counters + arrays for sparklines.</summary>
public sealed record AnalyticsPulseDto(
    int ConcurrentNow,
    int ConcurrentPrevMin,
    IReadOnlyList<int> ConcurrentSpark60s,
    int EventsPerSec,
    int EventsPerSecPrevHourAvg,
    IReadOnlyList<int> EventsSpark60s,
    int ErrorsPerMin,
    int ErrorsPerMinPrev,
    IReadOnlyList<int> ErrorsSpark60s,
    decimal RevenuePerHourUsd,
    decimal RevenuePerHourPrev,
    IReadOnlyList<int> RevenueSpark60s);
