namespace VelbeTec.Platform.Domain.Organization;

/// <summary>The Functions status snapshot the project list reads (design: <c>functions/design.md §5</c>).</summary>
public class FunctionsDashboardSnapshot
{
    /// <summary>
    /// A rolling 24-hour count, copied from the last projection rather than computed live.
    /// </summary>
    public long Invocations24h { get; set; }
    public long Errors24h { get; set; }
    public double ErrorRate24h { get; set; }
    public int? P95LatencyMs { get; set; }
    /// <summary>
    /// Per-bucket invocation counts used to draw the sparkline.
    /// </summary>
    public List<int> InvocationsSpark24h { get; set; } = [];
}
