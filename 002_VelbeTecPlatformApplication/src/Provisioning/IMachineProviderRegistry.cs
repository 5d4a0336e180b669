namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>Why a provisioning call failed, classified into the domain vocabulary rather than the vendor's.</summary>
public enum MachineProviderFailureKind
{
    /// <summary>
    /// A closed vocabulary: vendor errors are mapped onto one of these kinds, so callers branch on
    /// the kind rather than on vendor text. A new member has to be handled wherever callers switch
    /// on the kind.
    /// </summary>
    Unreachable,
    QuotaExceeded,
    /// <summary>The account cannot provide this machine tariff right now.</summary>
    CapacityRefused,
    CredentialRejected,
    InstanceCeiling,
    RegionUnavailable,
    AccountRestricted,
    /// <summary>Provider retirement reached its configured Manual stage.</summary>
    RetirementManual,
}

/// <summary>A vendor failure, classified: the closed <see cref="MachineProviderFailureKind"/> plus the human
/// detail for the log.</summary>
public sealed class MachineProviderFailureException(
    MachineProviderFailureKind kind, string detail) : InvalidOperationException(detail)
{
    /// <summary>
    /// The detail goes to the base Message for the log, and only FailureKind carries the
    /// classification. This derives from InvalidOperationException, so a catch for that base type
    /// also catches it; catch this type first where the kind matters.
    /// </summary>
    public MachineProviderFailureKind FailureKind { get; } = kind;
}
/// <summary>An authorization grant's declared duration plus the provider module name its token authorises.</summary>
public sealed record MachineProviderAuthorization(TimeSpan Lifetime, string Module);
/// <summary>Reference to the registry repository entry that holds one project's server OCI artifacts.</summary>
public sealed record ServerImageRepositoryRef(
    string Registry, string UserSpaceId, string RepositoryId, string RepositoryName, string Visibility);
/// <summary>Access credential returned for one project's private server-code artifacts.</summary>
public sealed record ServerImageCredential(
    string Registry, string Username, string Secret, DateTime ExpiresAt);
/// <summary>Resolved identity of one tag.</summary>
public sealed record ServerImageTagInfo(
    string Image, string Tag, string Digest, bool Present, DateTime? LastUpdatedAt);
/// <summary>Enough identity to delete one exact version, plus the tags that name it.</summary>
public sealed record ServerImageVersionRef(
    string Image, string Digest, DateTime LastUpdatedAt, IReadOnlyList<string> Tags);
/// <summary>Type-sensitive OCI manifest reference.</summary>
public sealed record ServerImageManifest(
    string Image, string Digest, string MediaType, string Content);
/// <summary>One reserved cloud endpoint.</summary>
public sealed record MachineProviderOccupiedEndpoint(
    string ProviderMachineId, string PublicIp, string Zone);
/// <summary>One open public service endpoint.</summary>
public sealed record MachineProviderTcpEndpoint(string Host, int Port);

/// <summary>Provisioning a <b>machine</b> is a two-step lifecycle: the provider reserves the instance first
/// (<see cref="ReserveAsync(string, string, string, CancellationToken)"/>), then later installs the machine
/// software once the reservation is booted and reachable (<see cref="InstallAsync"/>).</summary>
public interface IMachineProvider
{
    /// <summary>The provider's name.</summary>
    string Name { get; }

    /// <summary>Reserve a machine of a specific provider tariff.</summary>
    Task<ProvisionResult> ReserveAsync(string projectId, string env, string tariff, CancellationToken ct);

    /// <summary>Reserve one machine with a caller-selected provider reservation name.</summary>
    Task<ProvisionResult> ReserveAsync(string projectId, string env, string tariff, string instanceId,
        CancellationToken ct);

    /// <summary>Reserve one machine from an already-selected offer.</summary>
    Task<ProvisionResult> ReserveAsync(ResolvedProvisioningOffer offer, CancellationToken ct);

    /// <summary>Install the machine software on a reserved machine. <paramref name="imageRef"/>
    /// is the server-code reference the machine fetches. Poll the returned result's State until the install
    /// settles.</summary>
    Task<ProvisionResult> InstallAsync(
        string projectId,
        string env,
        string providerMachineId,
        string publicIp,
        string imageRef,
        IReadOnlyList<string> enrollTokens,
        DateTime notAfter,
        string? machineUplinkUrl,
        CancellationToken ct);

    /// <summary>Read one machine's current provisioning result by its provider id — the poll behind
    /// <see cref="InstallAsync"/>.</summary>
    Task<ProvisionResult> StatusAsync(string providerMachineId, MachineTariff tariff, int retirementStage, CancellationToken ct);

    /// <summary>Finish the provider-specific retirement of one machine.</summary>
    Task FinishRetirementAsync(string providerMachineId, CancellationToken ct)
        => Task.CompletedTask;

    /// <summary>Hard-remove a specific archived machine.</summary>
    Task DeleteArchivedMachineAsync(string projectId, string env, string providerMachineId, CancellationToken ct);

    /// <summary>Destroy one machine instance by its provider id.</summary>
    Task DestroyAsync(string projectId, string env, string providerMachineId, CancellationToken ct);

    /// <summary>Machine housekeeping. Providers which do not own orphans return 0.</summary>
    Task<int> DestroyOrphanMachinesAsync(CancellationToken ct);

    /// <summary>Start extending the authorization lifetime for an env.</summary>
    Task<ProvisionAuthorizationResult> BeginAuthorizationLifetimeExtensionAsync(
        string projectId, string env, CancellationToken ct);

    /// <summary>Confirm a provider guardrail change succeeded.</summary>
    Task<bool> ConfirmProviderGuardrailChangeAsync(
        string projectId, string env, CancellationToken ct);

    /// <summary>Continue authorization once an administrative silence was consumed.</summary>
    Task<ProvisionAuthorizationResult> AfterAdministrativeSilenceConsumedAsync(
        string projectId, string env, CancellationToken ct);

    /// <summary>Public endpoints already reserved by the cloud account. Providers without such a network
    /// contract return an empty list.</summary>
    Task<IReadOnlyList<MachineProviderOccupiedEndpoint>> ListOccupiedPublicEndpointsAsync(
        IReadOnlyList<string> zones, CancellationToken ct);

    /// <summary>The supported provider image label for a machine tariff, or null when there is none or the
    /// feed could not be read.</summary>
    Task<string?> GetSupportedProviderImageLabelAsync(
        string projectId, string env, MachineTariff tariff, CancellationToken ct);

    /// <summary>Resolve one concrete provider image id for the label advertised by
    /// <see cref="GetSupportedProviderImageLabelAsync"/>. Null means the image is unavailable.</summary>
    Task<string?> ResolveSupportedMachineImageAsync(string imageLabel, CancellationToken ct);

    /// <summary>TCP reachability of a public service.</summary>
    Task<bool> IsTcpReachableAsync(MachineProviderTcpEndpoint endpoint, CancellationToken ct);
}

/// <summary>Resolves an <see cref="IMachineProvider"/> by the name in a pool's <c>provider</c> field.</summary>
public interface IMachineProviderRegistry
{
    /// <summary>The provider for a pool's <c>provider</c> field.</summary>
    IMachineProvider Resolve(string providerName);
}
