namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Why an orchestrator launch handoff failed. Any kind not named here reads as the orchestrator
/// being unreachable.
/// </summary>
public enum OrchestratorFailureKind
{
    Unreachable,
    CapacityRefused,
    RegionUnavailable,
    CredentialRejected,
}
