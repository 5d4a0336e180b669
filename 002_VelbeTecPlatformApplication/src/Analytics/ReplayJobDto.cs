namespace VelbeTec.Platform.Application.Analytics;

/// <summary>
/// id zadački vosproizvedenija raw-sobytij (CONTRACTS.md §3, §5).
/// </summary>
/// <param name="JobId">id raboty.</param>
public sealed record ReplayJobDto(string JobId);
