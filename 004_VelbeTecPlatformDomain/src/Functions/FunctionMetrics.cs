/*
 * Plain data holders for a function's windowed metrics and its error breakdown; nothing here
 * computes or validates the values.
 */
namespace VelbeTec.Platform.Domain.Functions;

/// <summary>Rolling window metrics surfaced on function detail pages.</summary>
public class FunctionMetrics
{
    public int Invocations { get; set; }
    public int Errors { get; set; }
    public double ErrorRate { get; set; }
    /// <summary>
    /// Latency percentiles are nullable, so a window can carry counts without any timings.
    /// </summary>
    public double? P50Ms { get; set; }
    public double? P95Ms { get; set; }
    public double? P99Ms { get; set; }
    public int ColdStarts { get; set; }
    public List<int> Spark24h { get; set; } = new();       // 24 hourly buckets
}

public class FunctionErrorAggregate
{
    public string Name { get; set; } = string.Empty;
    public int Count { get; set; }
    public double Pct { get; set; }
}
