/*
 * Produces synthetic analytics data. Window turns a range and granularity into a point count and
 * step, and Series builds that many points ending now. Series seeds its generator with StableHash,
 * so the same seed string repeats the same values.
 */
using VelbeTec.Platform.Domain.Analytics;

namespace VelbeTec.Platform.Application.Analytics;

public sealed record EventTimelineMarkerDto(string Kind, DateTime At, string Label, object? Target);

public static class AnalyticsSynth
{
    public static (string G, int n, TimeSpan step) Window(string range, string granularity)
    {
        var g = string.IsNullOrEmpty(granularity) ? "day" : granularity;
        // Known ranges fix count and step whatever the granularity, and a null range counts as
        // "24h". Other ranges fall back on granularity, so "90d" with "hour" gives 48 one-hour
        // steps.
        var (n, step) = (range ?? "24h") switch
        {
            "1h" => (60, TimeSpan.FromMinutes(1)),
            "24h" => (g == "hour" ? 24 : 24, TimeSpan.FromHours(1)),
            "7d" => (7, TimeSpan.FromDays(1)),
            "30d" => (30, TimeSpan.FromDays(1)),
            _ => g == "minute" ? (60, TimeSpan.FromMinutes(1))
                : g == "hour" ? (48, TimeSpan.FromHours(1))
                : (30, TimeSpan.FromDays(1)),
        };
        // The granularity returned comes from the step, so "7d" with "minute" reports "day".
        return (step >= TimeSpan.FromDays(1) ? "day" : step >= TimeSpan.FromHours(1) ? "hour" : "minute", n, step);
    }

    public static TimeSeriesDto Series(string seed, string granularity, int count, TimeSpan step, double baseValue, bool withPrevious = true)
    {
        var rnd = new Random(StableHash(seed));
        var now = DateTime.UtcNow;
        var pts = Enumerable.Range(0, count)
            .Select(i =>
            {
                // Values land within 75–125% of baseValue. Both draws share one generator, so
                // withPrevious changes later values.
                var value = Math.Round(baseValue * (0.75 + rnd.NextDouble() * 0.5), 2);
                var prev = withPrevious ? Math.Round(baseValue * (0.7 + rnd.NextDouble() * 0.45), 2) : (double?)null;
                // With count 3 and one-hour steps, points fall at now-2h, now-1h and now.
                return new TsPoint(now - step * (count - 1 - i), value, prev);
            })
            .ToList();
        return new TimeSeriesDto(granularity, pts);
    }

    public static int StableHash(string s)
    {
        unchecked
        {
            int h = 17;
            foreach (var c in s)
            {
                h = h * 31 + c;
            }
            return h;
        }
    }
}

public sealed record AnalyticsEventQuery(
    string? EventType = null,
    string? Channel = null,
    string? VelbetecId = null,
    string? SessionId = null,
    string? Module = null,
    string? Tag = null,
    string? Q = null,
    DateTime? From = null,
    DateTime? To = null,
    string? DevicePlatform = null);
