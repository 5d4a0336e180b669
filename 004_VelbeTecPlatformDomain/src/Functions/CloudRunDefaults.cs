namespace VelbeTec.Platform.Domain.Functions;

/// <summary>Cloud Run sizing defaults by function kind (CR0.2 / NW-1 doc-010).
/// Applied on NEW cloud_run functions only at create (caller-supplied memory_mb /
/// timeout_s / max_concurrency still win); existing and platform_pooled functions
/// are unchanged. game_server resource rules are owned by their own slice.</summary>
public static class CloudRunDefaults
{
    /// <summary>
    /// Any kind other than the exact, case-sensitive "game_server" gets the general defaults,
    /// including null, empty or differently cased kinds. So "Game_Server" resolves to (512, 60,
    /// 80), not (2048, 3600, 1000).
    /// </summary>
    public static (int MemoryMb, int TimeoutS, int MaxConcurrency) For(string kind) =>
        string.Equals(kind, "game_server", StringComparison.Ordinal)
            ? (2048, 3600, 1000)
            : (512, 60, 80);

    /// <summary>Resolve effective Cloud Run resources, falling back to the per-kind
    /// default per field when the caller left a value at 0 (the wire-default sentinel).</summary>
    public static (int MemoryMb, int TimeoutS, int MaxConcurrency) Resolve(
        string kind, int memoryMb, int timeoutS, int maxConcurrency)
    {
        // Each field falls back on its own, and any value of 0 or below takes the default. For
        // example Resolve("api", 1024, 0, -1) gives (1024, 60, 80).
        var d = For(kind);
        return (memoryMb > 0 ? memoryMb : d.MemoryMb,
                timeoutS > 0 ? timeoutS : d.TimeoutS,
                maxConcurrency > 0 ? maxConcurrency : d.MaxConcurrency);
    }
}
