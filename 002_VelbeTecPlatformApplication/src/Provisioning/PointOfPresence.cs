namespace VelbeTec.Platform.Application.Provisioning
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// Which point of presence this control plane is, and therefore what a pool presents as.
    ///
    /// Direct connection is per cluster: a pool reaches only the point of presence of the
    /// cluster it runs on, never another's. A pool's control plane may sit in an aggregator
    /// that spans several; what decides the point of presence is where the pool runs. So the
    /// answer comes from the cluster this process serves, and from nothing else.
    /// </summary>
    public static partial class PointOfPresence
    {
        /// <summary>The accepted shape of a point-of-presence identifier.</summary>
        [GeneratedRegex("^[a-z]{3}-[0-9]+$")]
        public static partial Regex IdShape();

        /// <summary>Whether a value is a point-of-presence identifier.</summary>
        public static bool IsValidId(string? id) =>
            !string.IsNullOrEmpty(id) && IdShape().IsMatch(id);

        /// <summary>
        /// The point of presence for a region, or null when the cluster has none, or when the
        /// region is not the one this cluster serves. The point of presence belongs to the
        /// cluster, not to each of its regions, so the region must be checked against it.
        /// </summary>
        public static string? ForRegion(IClusterProvisioningSource? cluster, string? region)
        {
            // With no point of presence or a blank region, the answer is null, never a guess.
            if (cluster?.Pop == null || string.IsNullOrWhiteSpace(region))
            {
                return null;
            }

            // Only the given region is trimmed, and the comparison is ordinal. "EU-West" does not
            // match "eu-west", and the cluster's own region is used exactly as stored.
            if (!string.Equals(region.Trim(), cluster.Region, StringComparison.Ordinal))
            {
                return null;
            }

            return cluster.Pop;
        }
    }
}
