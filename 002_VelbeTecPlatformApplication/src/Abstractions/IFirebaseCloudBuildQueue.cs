/*
 * Declares a two-step build queue: enqueue a build request, then read a build's status by its id.
 */
namespace VelbeTec.Platform.Application.Abstractions;

public interface IFirebaseCloudBuildQueue
{
    Task<EnqueueBuildResultDto> EnqueueAsync(EnqueueBuildRequest request, CancellationToken ct);
    Task<BuildStatusDto> GetStatusAsync(string buildId, CancellationToken ct);
}
