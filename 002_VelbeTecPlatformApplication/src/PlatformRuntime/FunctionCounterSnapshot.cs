namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>
/// Point-in-time view of one function's gateway invocation counters.
/// All timestamps are UTC; <see cref="Invocations"/> is the total number
/// of upstream calls observed since <see cref="Since"/>.
/// </summary>
/// <param name="Since">Process-start anchor — for the gateway this is the boot timestamp.</param>
/// <param name="SeriesId">Per-process identifier, stable for the lifetime of the process.</param>
/// <param name="Invocations">Total upstream calls observed since <see cref="Since"/>.</param>
/// <param name="Failures">Upstream calls that raised a gateway-side error (timeout, 5xx, transport fault, etc.).</param>
/// <param name="Timeouts">Subset of <see cref="Failures"/> that were <see cref="GatewayFailureKind.Timeout"/>.</param>
/// <param name="Upstream5xx">Subset of <see cref="Failures"/> that were <see cref="GatewayFailureKind.Upstream5xx"/>.</param>
/// <param name="LastSuccessAt">Last successful invocation timestamp (UTC), or <c>null</c> if never observed.</param>
/// <param name="LastFailureAt">Last failed invocation timestamp (UTC), or <c>null</c> if never observed.</param>
/// <param name="LastDurationMs">Total gateway-side elapsed time of the most recent call, if known.</param>
/// <param name="LastOverheadMs">Gateway-side overhead of the most recent call, if known.</param>
public sealed record FunctionCounterSnapshot(
    DateTime Since,
    string SeriesId,
    long Invocations,
    long Failures,
    long Timeouts,
    long Upstream5xx,
    DateTime? LastSuccessAt,
    DateTime? LastFailureAt,
    int? LastDurationMs,
    int? LastOverheadMs);
