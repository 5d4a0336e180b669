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
/// <summary>Resolves an <see cref="IMachineProvider"/> by the name in a pool's <c>provider</c> field.</summary>
public interface IMachineProviderRegistry
{
    /// <summary>The provider for a pool's <c>provider</c> field.</summary>
    IMachineProvider? Resolve(string providerName);
}
