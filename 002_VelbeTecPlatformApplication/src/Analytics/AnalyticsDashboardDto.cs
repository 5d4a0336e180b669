using System.Collections.Generic;

namespace VelbeTec.Platform.Application.Analytics;

/// <summary>
/// Headline numbers and their comparison values for the analytics dashboard:
/// event totals, daily and monthly active users, revenue, the top SKU,
/// crash rate and forwarder health.
/// </summary>
public sealed record AnalyticsDashboardDto(
    long EventsTotal24h,
    string EventsTotal24hLabel,
    IReadOnlyList<int> EventsSpark24h,
    int DauNow,
    int DauPrev,
    IReadOnlyList<string> DauTopPlatforms,
    int Mau30d,
    int MauPrev,
    int MauPlatforms,
    decimal Revenue24hUsd,
    decimal RevenuePrevUsd,
    TopSkuDto TopSku,
    double CrashRate24hPct,
    double CrashRatePrevPct,
    int ForwardersHealthy,
    int ForwardersTotal,
    int ForwardersAlerts);

/// <summary>
/// The dashboard's top-selling SKU: its identifier, an emoji and display name, and its revenue in
/// US dollars, matching the dashboard's other Usd figures.
/// </summary>
public sealed record TopSkuDto(
    string Sku,
    string Emoji,
    string Name,
    decimal RevenueUsd);
