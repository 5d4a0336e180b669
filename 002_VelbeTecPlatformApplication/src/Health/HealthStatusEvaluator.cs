using VelbeTec.Platform.Domain.Health;

namespace VelbeTec.Platform.Application.Health;

/// <summary>Inputs to the write-time status decision, already normalized to domain-neutral values.</summary>
public readonly record struct HealthSample(
    double? CpuPct,
    bool InRestartWindow,
    bool Degraded);

/// <summary>One scheduled minute in the recent-window strip, gap-filled.</summary>
public readonly record struct HealthMinuteSlot(
    DateTime MinuteUtc,
    string Status,
    string? Signal,
    string Availability);

/// <summary>
/// Classifies raw signals into the shared status vocabulary. Write time only ever yields
/// green or yellow; red is derived from a probe's age (current time) or from its absence
/// (recent window).
/// </summary>
public sealed class HealthStatusEvaluator
{
    private readonly HealthOptions _options;

    public HealthStatusEvaluator(HealthOptions options) => _options = options;

    public string EvaluateWrite(HealthSample sample)
    {
        if (sample.Degraded || sample.InRestartWindow)
        {
            return "yellow";
        }

        if (sample.CpuPct is { } cpuPct && cpuPct > _options.CpuYellowThresholdPct)
        {
            return "yellow";
        }

        return "green";
    }

    /// <summary>
    /// A stale probe is itself the red signal — red fires from the TIMESTAMP, not from
    /// anything the probe said. A restarting signal turns a fresh probe yellow.
    /// </summary>
    public string DeriveCurrent(
        DateTime lastProbeTsUtc, string lastStatus, string? lastSignal, DateTime nowUtc)
    {
        // Strictly greater, so a probe exactly at the limit is still fresh.
        if (nowUtc - lastProbeTsUtc > TimeSpan.FromSeconds(_options.EffectiveRedAfterSeconds))
        {
            return "red";
        }

        if (lastSignal == "restarting")
        {
            return "yellow";
        }

        return lastStatus;
    }

    /// <summary>Gap-fills the recent window minute by minute; a minute with no covering
    /// probe is red with unknown availability.</summary>
    public IReadOnlyList<HealthMinuteSlot> FillMinuteStrip(
        IReadOnlyList<HealthProbe> probes, DateTime windowEndUtc, int minutes)
    {
        if (minutes < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(minutes), minutes, "window must cover at least one minute");
        }

        // Both ends are inclusive, so the strip holds exactly `minutes` slots: 3 minutes ending at
        // 10:05 gives 10:03, 10:04 and 10:05.
        var end = TruncateToMinute(windowEndUtc);
        var start = end.AddMinutes(-(minutes - 1));
        var coverage = _options.GapFillCoverageMinutes;

        var byMinute = new Dictionary<DateTime, HealthProbe>(minutes + coverage);
        foreach (var probe in probes)
        {
            // When two probes share a minute, the later one in the list wins. Probes before the
            // window start can still cover its first minutes.
            byMinute[TruncateToMinute(probe.Ts)] = probe;
        }

        var slots = new List<HealthMinuteSlot>(minutes);
        for (var cursor = start; cursor <= end; cursor = cursor.AddMinutes(1))
        {
            var probe = FindCoveringProbe(byMinute, cursor, coverage);
            slots.Add(probe is null
                ? new HealthMinuteSlot(cursor, "red", null, "unknown")
                : new HealthMinuteSlot(cursor, probe.Status, probe.Signal, AvailabilityOf(probe)));
        }

        return slots;
    }

    private static string AvailabilityOf(HealthProbe probe)
    {
        // A failed outcome counts as failed even when the status was green or yellow.
        if (probe.Outcome == "failed" || probe.Status == "red")
        {
            return "failed";
        }

        return probe.Status == "yellow" ? "degraded" : "up";
    }

    private static HealthProbe? FindCoveringProbe(
        Dictionary<DateTime, HealthProbe> byMinute, DateTime minute, int coverageMinutes)
    {
        // Offsets count up from 0, so the nearest probe at or before the minute wins. A probe
        // covers its own minute and the next coverage minus one: with coverage 3, a probe at 10:01
        // fills 10:01 to 10:03. Coverage below 1 leaves every minute red.
        for (var offset = 0; offset < coverageMinutes; offset++)
        {
            if (byMinute.TryGetValue(minute.AddMinutes(-offset), out var probe))
            {
                return probe;
            }
        }

        return null;
    }

    /// <summary>
    /// Drops seconds and below, and stamps the kind as UTC without converting the value.
    /// </summary>
    private static DateTime TruncateToMinute(DateTime ts) =>
        new(ts.Year, ts.Month, ts.Day, ts.Hour, ts.Minute, 0, DateTimeKind.Utc);
}
