namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Adds the launch-authorized process-stop call to the orchestrator transport while keeping
/// both service seams independent.
/// </summary>
public interface IProcessStopGateway
{
    /// <summary>
    /// Returns a bool instead of throwing on a refused stop. cause travels with the request for the
    /// orchestrator.
    /// </summary>
    Task<bool> TryStopProcessAsync(RoomScope scope, string machineId, string roomName, string cause, CancellationToken ct);
}
