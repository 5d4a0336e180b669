/*
 * Records holding thirty-day storefront statistics: revenue, counts, optional trends, per-platform
 * and per-item revenue, and a sparkline series.
 */
using VelbeTec.Platform.Application.Common;
namespace VelbeTec.Platform.Application.Storefronts;

public sealed record PlatformRevenueDto(
    string Platform,
    MoneyDto Revenue);

public sealed record ItemRevenueDto(
    string ItemId,
    MoneyDto Revenue);

/// <summary>
/// Nullable trends keep a missing percentage distinct from zero.
/// </summary>
public sealed record StorefrontStats30dDto(
    MoneyDto Revenue,
    int Impressions,
    int Conversions,
    double? RevenueTrendPct,
    double? ImpressionsTrendPct,
    double? ConvTrendPct,
    IReadOnlyList<PlatformRevenueDto> ByPlatform,
    IReadOnlyList<ItemRevenueDto> ByItem,
    IReadOnlyList<int> Sparkline);
