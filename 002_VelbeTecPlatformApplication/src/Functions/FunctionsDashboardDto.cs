namespace VelbeTec.Platform.Application.Functions;

/// <summary>The Functions dashboard headline tiles, aggregated across all accessible projects.</summary>
public sealed record FunctionsDashboardDto(
    int FunctionsLive,
    int FunctionsNewThisWeek,
    int ReplicasRunning,
    int ReplicasRegions,
    int ReplicasScaling,
    long Invocations24h,
    double InvocationsDeltaPct,
    IReadOnlyList<int> InvocationsSpark24h,
    double ErrorRate24h,
    double ErrorRateDeltaPp,
    int? P95Latency24h,
    int RegionsCovered,
    IReadOnlyList<string> RegionCodesCovered);
