namespace VelbeTec.Platform.Application.Provisioning;
/// <summary>TLS and NATS material returned to one machine during startup.</summary>
public sealed record MachineTlsMaterialDto(
    byte[] LocalLeafPrivateKeys,
    string ServerCert,
    byte[] ServerKey,
    string Ca,
    string Fingerprint,
    string NatsServerName,
    IReadOnlyList<string> NatsPeers);

/// <summary>Provides the TLS material of one machine deployment.</summary>
public interface IMachineTlsMaterialService
{
    /// <summary>
    /// The result holds private key bytes (LocalLeafPrivateKeys, ServerKey) alongside the public
    /// certificate and CA strings.
    /// </summary>
    Task<MachineTlsMaterialDto> GetAsync(string projectId, string env, string deploymentId, CancellationToken ct);
}
