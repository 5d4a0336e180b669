using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>Env-scoped. List with filters; get one running replica; <c>restart</c> bounces it
/// in place; <c>stop</c> drains + drops one replica. Example projects are read-only.</summary>
[ExampleLocked]
public interface IReplicasService
{
    /// <summary>
    /// Scoped to (projectId, env). The filter is applied within that scope.
    /// </summary>
    [ExampleAllowed]
    Task<IReadOnlyList<ReplicaDto>> ListAsync(string projectId, string env, ReplicasFilter f, CancellationToken ct);
    [ExampleAllowed]
    Task<ReplicaDto?> GetAsync(string projectId, string env, string replicaId, CancellationToken ct);
    /// <summary>
    /// Get, restart and stop all return ReplicaDto?, so callers must handle a null result.
    /// </summary>
    Task<ReplicaDto?> RestartAsync(string projectId, string env, string replicaId, CancellationToken ct);
    /// <summary>
    /// Only stop takes a request body. Restart takes no options.
    /// </summary>
    Task<ReplicaDto?> StopAsync(string projectId, string env, string replicaId, StopReplicaRequest req, CancellationToken ct);
}
