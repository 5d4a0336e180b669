using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// One selectable point: a platform location code (where traffic meets the platform) and the
/// cloud region the provider places the infrastructure in.
/// </summary>
public sealed record DeploymentPoint(string Pop, string Region);

/// <summary>
/// Resolving a platform location code to the point it offers — the choice is validated against
/// the closed offered set and never treated as a cloud region nor sent to the provider as one.
/// </summary>
public static class DeploymentPointPlacement
{
    public static DeploymentPoint? Offered(IClusterProvisioningSource cluster, string? pop)
    {
        // A blank or absent pop resolves to no point rather than throwing. ProviderRegionFor turns
        // that null into PopNotOffered.
        if (string.IsNullOrWhiteSpace(pop))
        {
            return null;
        }

        // Trimmed so " eu1 " matches "eu1". The comparison stays ordinal, so "EU1" does not.
        var id = pop.Trim();
        // The first match wins if a pop is offered twice. Null when none matches.
        return cluster.OfferedPoints.FirstOrDefault(p => string.Equals(p.Pop, id, StringComparison.Ordinal));
    }

    /// <summary>
    /// The provider region for a placement — the resolved point's cloud region. Throws when the
    /// pop is not among the offered points.
    /// </summary>
    public static string ProviderRegionFor(IClusterProvisioningSource cluster, string? pop)
        => Offered(cluster, pop)?.Region
            ?? throw DomainException.PopNotOffered(pop, cluster.OfferedPoints.Select(p => p.Pop));
}
