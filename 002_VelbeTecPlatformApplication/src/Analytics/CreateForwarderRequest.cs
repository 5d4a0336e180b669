/*
 * Carries a new forwarder's settings; batch size, batch wait, sampling and retry may each be left
 * null.
 */
namespace VelbeTec.Platform.Application.Analytics;

public sealed record CreateForwarderRequest(
    string Kind, string Name, string Env, string Endpoint,
    string AuthSecretRef, int? BatchSize, int? BatchWaitMs,
    double? Sampling, RetrySpecDto? Retry);
