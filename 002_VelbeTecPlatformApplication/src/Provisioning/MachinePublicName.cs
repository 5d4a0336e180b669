namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// The stable PER-MACHINE public name: every machine an account launches is additionally
/// reachable at <c>&lt;machine-id&gt;.&lt;zone&gt;</c>. The machine-id is the launch-time cloud
/// identifier (<c>worker-poc-XXXXXXXX</c>) — trimmed, lowercased and with underscores mapped to
/// hyphens, the same transform the worker name binding applies, then the shared zone suffix.
/// </summary>
public static class MachinePublicName
{
    /// <summary>The DNS form of a machine id: trimmed, lowercased, underscores → hyphens.</summary>
    public static string Label(string id)
        => id.Trim().ToLowerInvariant().Replace('_', '-');

    /// <summary>
    /// The machine's public FQDN (<c>worker-poc-XXXX.testing.example</c>) under the shared
    /// tenant zone.
    /// </summary>
    public static string For(string machineId, string zone) => Label(machineId) + "." + NormalizeZone(zone);

    /// <summary>
    /// The POOL-scoped machine name, <c>&lt;machine&gt;.&lt;pool&gt;.&lt;zone&gt;</c> — isolation
    /// between pools is a property of the NAME, not of one shared zone, so machines of different
    /// pools never share a parent name.
    /// </summary>
    public static string PoolScopedFor(string poolId, string machineId, string zone)
        => $"{Label(machineId)}.{Label(poolId)}.{NormalizeZone(zone)}";

    /// <summary>The zone wildcard, <c>*.&lt;zone&gt;</c>.</summary>
    public static string Wildcard(string zone) => "*." + NormalizeZone(zone);

    /// <summary>The ACME dns-01 challenge name for the zone,
    /// <c>_acme-challenge.&lt;zone&gt;</c>.</summary>
    public static string AcmeChallenge(string zone) => "_acme-challenge." + NormalizeZone(zone);

    /// <summary>Zone trimmed, lowercased, with no trailing dot.</summary>
    public static string NormalizeZone(string zone) => zone.Trim().TrimEnd('.').ToLowerInvariant();
}
