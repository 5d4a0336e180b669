namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>Provides the TLS material of one machine deployment.</summary>
public interface IMachineTlsMaterialService
{
    Task<MachineTlsMaterialDto> GetAsync(string projectId, string env, string deploymentId, CancellationToken ct);
}
