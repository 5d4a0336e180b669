using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Domain.Provisioning;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// The pool install artifact read: built per machine at request time (TB) — the live machine's
/// pull credential for its project's image repository and the pool's pinned image reference.
/// Refused when no image registry is configured.
/// </summary>
public sealed class MachineImageCredentialService : IMachineImageCredentialService
{
    private IPoolMachineStore _machines;
    private IMachinePoolStore _pools;
    /// <summary>
    /// This may be null. Issuing is then refused, but only after the machine and pool checks pass.
    /// </summary>
    private IServerImageRegistry? _registry;

    public MachineImageCredentialService(IPoolMachineStore machines,
        IMachinePoolStore pools, IServerImageRegistry? registry)
    {
        _machines = machines;
        _pools = pools;
        _registry = registry;
    }

    public async Task<MachineImageCredentialDto> IssueAsync(string projectId, string env,
        string deploymentId, CancellationToken ct)
    {
        var machine = await _machines.GetAsync(deploymentId, ct);
        // A machine from another project or env gets the same NotFound as an absent one, so the
        // response does not reveal that it exists.
        if (machine == null || !string.Equals(machine.ProjectId, projectId, StringComparison.Ordinal)
            || !string.Equals(machine.Env, env, StringComparison.Ordinal))
            throw DomainException.NotFound("Pool machine");
        // A credential is issued only to a machine whose state MachineStates.IsLive accepts.
        if (!MachineStates.IsLive(machine.State))
            throw DomainException.NotFound("Pool machine");
        // The pool is looked up before the registry check, so a missing pool reports NotFound even
        // when no registry is configured.
        var pool = await _pools.GetAsync(machine.PoolId, ct)
            ?? throw DomainException.NotFound("Machine pool");
        if (_registry is null)
            throw DomainException.ImageRegistryNotConfigured();
        // A new grant is requested on every call, scoped to the project rather than the pool.
        var credential = await _registry.IssueCredentialAsync(projectId, ct);
        // The ref comes only from the pool's slug, version and digest, so every machine in a pool
        // gets the same pinned reference.
        var imageRef = _registry.RepositoryFor(projectId).ImageRef(
            pool.ExecutorSlug, pool.ImageVersion, pool.ImageDigest);
        return new MachineImageCredentialDto(
            credential.Registry, credential.Repository, credential.Username,
            credential.Secret, credential.ExpiresAt, imageRef);
    }
}

/// <summary>
/// What a pool install command consumes and every machine's worker reads at boot: the registry
/// pull credential and the pinned image reference.
/// </summary>
/// <param name="ImageRef">The pinned machine ref (AH): the reference every machine must run.</param>
public sealed record MachineImageCredentialDto(
    string Registry, string Repository, string Username, string Secret,
    [property: System.Text.Json.Serialization.JsonPropertyName("expires_at")] DateTime ExpiresAt,
    [property: System.Text.Json.Serialization.JsonPropertyName("image_ref")] string? ImageRef);
