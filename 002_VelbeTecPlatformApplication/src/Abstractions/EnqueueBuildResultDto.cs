/*
 * Immutable positional record holding a build id, source bundle URI, hash string, queue time and
 * stub flag.
 */
namespace VelbeTec.Platform.Application.Abstractions;

public sealed record EnqueueBuildResultDto(
    string BuildId,
    string SourceBundleUri,
    string Sha256,
    DateTime QueuedAt,
    bool IsStub);
