/*
 * Records for a log entry and for the replica and region a log line comes from.
 */
namespace VelbeTec.Platform.Application.PlatformRuntime;

public sealed record LogRequest(string Message, string Level, object? Data, string? FunctionSlug, string? FunctionId);
public sealed record LogLineOrigin(string ReplicaId, string Region);
