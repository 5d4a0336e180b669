/*
 * Retry settings: a maximum attempt count, with the backoff given as a string.
 */
namespace VelbeTec.Platform.Application.Analytics;

public sealed record RetrySpecDto(int MaxAttempts, string Backoff);
