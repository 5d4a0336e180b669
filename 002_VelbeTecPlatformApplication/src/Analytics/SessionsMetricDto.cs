/*
 * Immutable records for session time series with averages, and for a funnel made of named steps
 * with counts.
 */
using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Analytics
{
    /// <summary>
    /// The nullable duration and percentages can be absent rather than zero.
    /// </summary>
    public sealed record SessionsMetricDto(
        TimeSeriesDto Concurrent,
        TimeSeriesDto Started,
        double? DurationAvgS,
        double? NewPct,
        double? ReturningPct);

    public sealed record IapFunnelStepDto(
        string Name,
        int Count,
        double? ConversionFromPrevPct);

    public sealed record IapFunnelMetricDto(
        IReadOnlyList<IapFunnelStepDto> Steps);
}
