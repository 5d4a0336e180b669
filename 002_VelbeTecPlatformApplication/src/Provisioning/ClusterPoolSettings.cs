namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// The configuration keys the cluster's venue needs — named once so the provisioning path that
/// reads them and the validation that reports their absence never disagree.
/// </summary>
public static class ClusterPoolSettings
{
    /// <summary>
    /// The double underscore is the .NET configuration separator for environment variables, so this
    /// key binds to the Cluster:Region section path.
    /// </summary>
    public const string Region = "Cluster__Region";
    public const string Pop = "Cluster__Pop";
    public const string Provider = "Provisioning__Provider";
    public const string MachineType = "Provisioning__MachineType";

    /// <summary>Everything the venue is missing; empty for a cluster with nothing to place.</summary>
    public static IReadOnlyList<string> Missing(IClusterProvisioningSource cluster)
    {
        // A cluster that doesn't offer the platform-infra mode has nothing to place, so it reports
        // nothing. The ordinal match means case must be exact.
        if (!cluster.OfferedModes.Contains("platform-infra", StringComparer.Ordinal))
        {
            return Array.Empty<string>();
        }

        // Sized for the four keys, since each can be reported at most once.
        var missing = new List<string>(4);

        // A blank or whitespace-only region counts as missing.
        if (string.IsNullOrWhiteSpace(cluster.Region))
        {
            missing.Add(Region);
        }

        // A single-placement cluster names its point directly; a multi-point one names the points
        // it serves and lets a requested pop pick among them.
        if (cluster.Pop is null && cluster.OfferedPoints.Count == 0)
        {
            missing.Add(Pop);
        }

        // The provider is trimmed first, so surrounding spaces alone never make it unknown.
        if (!VelbeTec.Platform.Domain.Provisioning.MachineProviders.IsKnown(cluster.Provider?.Trim()))
        {
            missing.Add(Provider);
        }

        if (string.IsNullOrWhiteSpace(cluster.MachineType))
        {
            missing.Add(MachineType);
        }

        return missing;
    }
}
