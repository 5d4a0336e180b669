/*
 * Holds one ingestion lag and health reading, either possibly null, with its measurement time.
 */
using System;

namespace VelbeTec.Platform.Application.Analytics;

/// <summary>
/// Pipeline health snapshot.
/// </summary>
public sealed record IngestionStatusDto(
    int?     LagSeconds,
    bool?    Healthy,
    DateTime MeasuredAt)
{
    /// <summary>
    /// Lag limit of 300 seconds, five minutes; this record never compares LagSeconds against it.
    /// </summary>
    public const int HealthyLagSecondsMax = 300;
}
