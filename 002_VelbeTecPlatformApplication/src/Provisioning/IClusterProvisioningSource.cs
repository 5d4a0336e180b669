/*
 * Read-only view of a resolved provisioning target; Region is its only nullable property.
 */
namespace VelbeTec.Platform.Application.Provisioning;

// resolved env provisioning target
public interface IClusterProvisioningSource
{
    string? Region { get; }
    string Pop { get; }
    string Provider { get; }
    string MachineType { get; }
    /// <summary>
    /// Modes are offered as plain strings, while deployment points are typed.
    /// </summary>
    IReadOnlyList<string> OfferedModes { get; }
    // declared deployment points
    IReadOnlyList<DeploymentPoint> OfferedPoints { get; }
    MachineRetirementMode MachineRetirement { get; }
}
