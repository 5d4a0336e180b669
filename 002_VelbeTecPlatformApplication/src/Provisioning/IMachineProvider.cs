/*
 * Defines the contract through which machines for a pool are created, inspected, destroyed and
 * listed, along with the records that pass across it. Failures surface as
 * MachineProviderException, whose kind maps to a stable error code. MachineProviderRegistry
 * chooses the implementation by its Name.
 */
namespace VelbeTec.Platform.Application.Provisioning;

public sealed record MachineCreateSpec(string PoolId, string ProjectId, string Env, string MachineId, string Region, string MachineType, string ImageVersion, string? ImageRef = null, MachineStartupEnvironment? Startup = null, string? LauncherImageRef = null, int? RoomsPerMachine = null, string? PublicHost = null);

public sealed record ProviderMachineRef(string ProviderMachineId, string MachineId);

public sealed record MachineStartupMaterial(IReadOnlyList<string> Tags, IReadOnlyList<KeyValuePair<string, string>> Environment, string UserData);

public sealed record ProviderMachineInspection(string ProviderMachineId, string ProviderStatus, string PublicIp, long? TrafficBytes = null, string? PowerStatus = null);

public sealed class MachineProviderException : Exception
{
    /// <summary>
    /// The base message and SafeDetail are the same string, so either can be shown.
    /// </summary>
    public MachineProviderException(MachineProviderFailureKind kind, string safeDetail) : base(safeDetail)
    {
        Kind = kind;
        SafeDetail = safeDetail;
    }

    public MachineProviderFailureKind Kind { get; }

    public string SafeDetail { get; }

    /// <summary>
    /// Maps each kind to a snake_case code; RetirementManual becomes "machine_retirement_manual",
    /// and any kind not listed falls back to "unreachable".
    /// </summary>
    public string ErrorCode => Kind switch
    {
        MachineProviderFailureKind.Unreachable => "unreachable",
        MachineProviderFailureKind.QuotaExceeded => "quota_exceeded",
        MachineProviderFailureKind.CapacityRefused => "capacity_refused",
        MachineProviderFailureKind.CredentialRejected => "credential_rejected",
        MachineProviderFailureKind.InstanceCeiling => "instance_ceiling",
        MachineProviderFailureKind.RegionUnavailable => "region_unavailable",
        MachineProviderFailureKind.AccountRestricted => "account_restricted",
        MachineProviderFailureKind.RetirementManual => "machine_retirement_manual",
        _ => "unreachable",
    };
}

public interface IMachineProvider
{
    string Name { get; }

    Task<ProviderMachineRef> CreateAsync(MachineCreateSpec spec, CancellationToken ct);

    Task<ProviderMachineInspection> InspectAsync(string providerMachineId, CancellationToken ct);

    Task DestroyAsync(string providerMachineId, CancellationToken ct);

    Task<IReadOnlyList<ProviderMachineRef>> ListAsync(string poolId, CancellationToken ct);

    /// <summary>
    /// Providers that do not override this return null.
    /// </summary>
    MachineStartupMaterial RenderStartup(MachineCreateSpec spec)
    {
        return null!;
    }
}

public sealed class MachineProviderRegistry : IMachineProviderRegistry
{
    private readonly Dictionary<string, IMachineProvider> _providers;

    /// <summary>
    /// Names are compared ordinally, so they are case-sensitive; two providers with the same Name
    /// make ToDictionary throw ArgumentException at construction.
    /// </summary>
    public MachineProviderRegistry(IEnumerable<IMachineProvider> providers) =>
        _providers = providers.ToDictionary(p => p.Name, p => p, StringComparer.Ordinal);

    /// <summary>
    /// An unknown name yields null rather than an exception, so callers must check the result.
    /// </summary>
    public IMachineProvider? Resolve(string providerName) =>
        _providers.TryGetValue(providerName, out var provider) ? provider : null;
}
