/*
 * Declares listing a project's local development sessions and stopping one of them by sessionId.
 */
using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Application.Abstractions;

public interface ILocalDevService
{
    Task<IReadOnlyList<LocalDevSessionDto>> ListAsync(string projectId, CancellationToken ct);
    Task StopAsync(string projectId, string sessionId, CancellationToken ct);
}
