namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>How a machine's retirement proceeds.</summary>
public enum MachineRetirementMode
{
    /// <summary>
    /// Manual pairs with MachineProviderFailureKind.RetirementManual, which signals that retirement
    /// reached this stage.
    /// </summary>
    Manual,
    Automatic
}
