namespace VelbeTec.Platform.Application.Analytics;

/// <summary>
/// Current retention policy.
/// </summary>
public sealed record RetentionInfoDto(
    string Tier,
    int HotDays,
    int WarmDays,
    int ColdDays);
