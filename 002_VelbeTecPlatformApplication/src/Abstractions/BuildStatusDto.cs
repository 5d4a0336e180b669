/*
 * Immutable positional record describing one build's status; the URLs, both timestamps and the
 * error message may each be null.
 */
namespace VelbeTec.Platform.Application.Abstractions;

public sealed record BuildStatusDto(
    string BuildId,
    string Status,
    string? FunctionUrl,
    string? LogsUrl,
    DateTime? StartedAt,
    DateTime? FinishedAt,
    string? ErrorMessage,
    bool IsStub);
