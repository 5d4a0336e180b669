using VelbeTec.Platform.Domain.Analytics;

namespace VelbeTec.Platform.Application.Analytics;

public interface IAnalyticsStore
{
    Task AddEventsAsync(IReadOnlyCollection<AnalyticsEvent> events, CancellationToken ct);

    Task<long> CountEventsSinceAsync(string projectId, string env, DateTime since, CancellationToken ct);

    /// <summary>
    /// Takes no env, so this checks the project across all of its environments, unlike the event
    /// reads around it.
    /// </summary>
    Task<bool> AnyEventAsync(string projectId, CancellationToken ct);

    /// <summary>
    /// skip and take page the filtered events of one project and environment.
    /// </summary>
    Task<IReadOnlyList<AnalyticsEvent>> ListEventsAsync(string projectId, string env, AnalyticsEventQuery query, int skip, int take, CancellationToken ct);
    Task<AnalyticsEvent> FindEventAsync(string projectId, string env, string eventId, CancellationToken ct);

    /// <summary>
    /// Dashboards are keyed by project only, with no env parameter, unlike events.
    /// </summary>
    Task<IReadOnlyList<AnalyticsClonedDashboard>> ListDashboardsAsync(string projectId, CancellationToken ct);
    Task<AnalyticsClonedDashboard> FindDashboardAsync(string projectId, string dashboardId, CancellationToken ct);
    Task AddDashboardAsync(AnalyticsClonedDashboard dashboard, CancellationToken ct);
    /// <summary>
    /// Persists <paramref name="dashboard"/>'s whole document, replacing any existing
    /// one. Returns <c>false</c> when no row matched.
    /// </summary>
    Task<bool> UpdateDashboardAsync(AnalyticsClonedDashboard dashboard, CancellationToken ct);
    /// <summary>Returns <c>false</c> when no dashboard with that id is present.</summary>
    Task<bool> RemoveDashboardAsync(string projectId, string dashboardId, CancellationToken ct);
    /// <summary>Deletes the analytics data of a project environment. Returns the total deleted row count.</summary>
    Task<int> DeleteEnvAsync(string projectId, string env, CancellationToken ct);
}
