namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>Issues the image-pull credential for one machine deployment.</summary>
public interface IMachineImageCredentialService
{
    /// <summary>
    /// Scoped to project, environment and deployment, not to a machine id.
    /// </summary>
    Task<MachineImageCredentialDto> IssueAsync(string projectId, string env, string deploymentId, CancellationToken ct);
}
