/*
 * Immutable records pairing error-rate and crash-rate time series with error entries, each a
 * message, count and nullable source.
 */
using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Analytics
{
    public sealed record CrashTopErrorDto(
        string Message,
        int Count,
        string? Source);

    public sealed record CrashesMetricDto(
        TimeSeriesDto ErrorRate,
        TimeSeriesDto CrashRate,
        IReadOnlyList<CrashTopErrorDto> TopErrors);
}
