/*
 * Declares read access to analytics events in a project environment, plus per-project event types
 * and a replay that returns a ReplayJobDto.
 */
using VelbeTec.Platform.Application.Analytics;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Abstractions;

public interface IEventsExplorerService
{
    Task<Page<AnalyticsEventDto>> ListAsync(string projectId, string env, EventsFilter f, CancellationToken ct);
    Task<AnalyticsEventDto> GetAsync(string projectId, string env, string eventId, CancellationToken ct);
    /// <summary>
    /// Event types are listed per project only, with no env argument.
    /// </summary>
    Task<IReadOnlyList<EventTypeDto>> ListTypesAsync(string projectId, CancellationToken ct);
    Task<ReplayJobDto> ReplayAsync(string projectId, string env, EventReplayRequest req, CancellationToken ct);
}
