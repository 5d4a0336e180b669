namespace VelbeTec.Platform.Application.Common;

/// <summary>
/// The dedup row for an idempotency key.
/// </summary>
/// <param name="PayloadHash">Hash of the canonical write body; the same key
/// presented with a different body is <c>IDEMPOTENCY_MISMATCH</c>.</param>
/// <param name="Completed">Whether the original write had completed.</param>
/// <param name="ResponseBody">The stored response body, replayed to the
/// caller.</param>
public sealed record IdempotencyRecord(
    string PayloadHash,
    bool Completed,
    int StatusCode,
    string ResponseBody,
    bool Held = false,
    IReadOnlyList<string>? AcceptedIds = null);
