namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>Registers and removes a machine's DNS record in one zone.</summary>
public interface IMachineDnsRegistrar
{
    string Zone { get; }

    Task RegisterAsync(string machineId, string publicIp, CancellationToken ct);

    /// <summary>
    /// Removal is keyed by pool and machine, while registration is keyed by machine and IP.
    /// </summary>
    Task UnregisterAsync(string poolId, string machineId, CancellationToken ct);
}
