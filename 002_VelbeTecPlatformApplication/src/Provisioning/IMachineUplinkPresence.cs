namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>Answers "does this machine have a live launcher session here?" — the liveness half of the phase
/// machine. On a restart the set is empty, so a machine reads as absent until its launcher reconnects.</summary>
public interface IMachineUplinkPresence
{
    /// <summary>True when the launcher for this machine has a live uplink session on this server instance.</summary>
    bool IsConnected(string projectId, string env, string machineId);
}
