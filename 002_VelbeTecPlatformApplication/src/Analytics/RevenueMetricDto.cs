/*
 * Immutable record of revenue series, overall and split by platform and storefront, in one
 * currency.
 */
namespace VelbeTec.Platform.Application.Analytics
{
    public sealed record RevenueMetricDto(
        TimeSeriesDto Revenue,
        GroupedTimeSeriesDto RevenueByPlatform,
        GroupedTimeSeriesDto RevenueByStorefront,
        string Currency,
        long? ArpuMinor,
        long? ArppuMinor);
}
