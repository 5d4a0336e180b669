/*
 * Declares the contract for per-project analytics: dashboard, baseline, pulse, timeline and
 * ingestion reads, getting and setting retention, and listing, creating, updating and deleting
 * dashboard clones.
 */
using VelbeTec.Platform.Application.Analytics;

namespace VelbeTec.Platform.Application.Abstractions;

public interface IAnalyticsService
{
    /// <summary>
    /// Only the dashboard and ingestion reads take an env; pulse, timeline, retention and clones
    /// are scoped by projectId alone.
    /// </summary>
    Task<AnalyticsDashboardDto> GetDashboardAsync(string projectId, string env, CancellationToken ct);
    Task<BaselineEnvelopeDto> GetBaselineAsync(string projectId, string baseline, BaselineFilter f, CancellationToken ct);

    Task<AnalyticsPulseDto> GetPulseAsync(string projectId, CancellationToken ct);
    Task<IReadOnlyList<AnalyticsTimelineMarker>> GetTimelineAsync(string projectId, CancellationToken ct);
    Task<AnalyticsIngestionDto> GetIngestionAsync(string projectId, string env, CancellationToken ct);
    Task<RetentionDto> GetRetentionAsync(string projectId, CancellationToken ct);
    /// <summary>
    /// Takes and returns RetentionDto, so the request and the response share one shape.
    /// </summary>
    Task<RetentionDto> SetRetentionAsync(string projectId, RetentionDto req, CancellationToken ct);
    Task<IReadOnlyList<AnalyticsDashboardCloneDto>> ListClonesAsync(string projectId, CancellationToken ct);
    Task<AnalyticsDashboardCloneDto> CreateCloneAsync(string projectId, CreateDashboardCloneRequest req, CancellationToken ct);
    Task<AnalyticsDashboardCloneDto> UpdateCloneAsync(string projectId, string dashboardId, UpdateDashboardCloneRequest req, CancellationToken ct);
    Task DeleteCloneAsync(string projectId, string dashboardId, CancellationToken ct);
}
