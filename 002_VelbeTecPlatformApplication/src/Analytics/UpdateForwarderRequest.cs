/*
 * Update request; unlike creation it has no Kind, Env or AuthSecretRef, and its tuning values stay
 * nullable.
 */
namespace VelbeTec.Platform.Application.Analytics;

public sealed record UpdateForwarderRequest(
    string Name, string Endpoint,
    int? BatchSize, int? BatchWaitMs,
    double? Sampling, RetrySpecDto? Retry);
