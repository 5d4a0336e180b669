/*
 * Single-method ingest contract: a request of events for one project and environment goes in, and
 * an ingest result comes back.
 */
namespace VelbeTec.Platform.Application.Analytics;

public interface IAnalyticsIngestService
{
    Task<IngestResultDto> IngestAsync(string projectId, string env, IngestEventsRequest req, CancellationToken ct);
}
