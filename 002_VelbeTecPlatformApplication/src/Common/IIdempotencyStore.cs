/*
 * Idempotency records keyed by a caller-supplied id. TryClaimAsync and TryResumeAsync both take
 * the payload hash and report success as a bool. CompleteAsync stores a status code and response
 * body, and HoldAsync stores the list of accepted ids.
 */
namespace VelbeTec.Platform.Application.Common;

public interface IIdempotencyStore
{
    Task<bool> TryClaimAsync(string id, string payloadHash, DateTimeOffset now, CancellationToken ct);
    Task<IdempotencyRecord?> FindAsync(string id, CancellationToken ct);
    Task CompleteAsync(string id, int statusCode, string responseBody, CancellationToken ct);
    Task ReleaseAsync(string id, CancellationToken ct);
    Task HoldAsync(string id, IReadOnlyList<string> acceptedIds, CancellationToken ct);
    Task<bool> TryResumeAsync(string id, string payloadHash, CancellationToken ct);
}
