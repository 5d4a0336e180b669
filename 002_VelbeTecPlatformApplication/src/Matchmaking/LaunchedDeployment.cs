namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// One executor launch the platform has recorded for an environment.
/// <para>
/// The record exists for bookkeeping the orchestrator itself needs: who the launch belongs to,
/// which room record the resulting process is expected to register, whether that process has
/// since registered or died, and the execution env handle the launch produced, kept so a launch
/// can be released. It is not resolver-dependent launch state and not room topology — a room's
/// routable endpoint stays in <see cref="RoomDirectoryEntry" />, and the linker never reads this.
/// </para>
/// <para>
/// <see cref="ProjectId" /> + <see cref="Env" /> are copied from the launch's <see cref="RoomScope" />
/// when the record is written, so completion (which matches the room directory by scope plus
/// room name) reaches the record without keeping a reference back to the scope.
/// </para>
/// </summary>
public sealed record LaunchedDeployment(
    string ProjectId,
    string Env,
    string FunctionSlug,
    string DeploymentId,
    string? ExpectedRoomName,
    string Region,
    DeploymentState State,
    LaunchOrigin Origin,
    DateTimeOffset LaunchedAt,
    DateTimeOffset? RegisteredAt,
    DateTimeOffset? DeadAt,
    string? ExecutorRun = null,
    // The classified cause, set with MarkFailedAsync.
    OrchestratorFailureKind? FailureKind = null,
    string? FailureDetail = null,
    string? MachineId = null,
    string? ImageRef = null)
{
    /// <summary>
    /// The two pooled kinds share the "platform-pooled" ExecutorRun marker and differ only in
    /// whether MachineId is set, so this and IsPooledProcess are never both true. Any other
    /// ExecutorRun, including null, makes the record neither kind. The comparison is ordinal and
    /// case-sensitive.
    /// </summary>
    public bool IsPooledMachine =>
        ExecutorRun == "platform-pooled" && MachineId is null;

    /// <summary>
    /// Pooled marker plus a MachineId: one game process on a shared machine.
    /// </summary>
    public bool IsPooledProcess =>
        ExecutorRun == "platform-pooled" && MachineId is not null;

    /// <summary>
    /// No ExpectedRoomName means no matchCreate at boot, so this record is not expected to
    /// register.
    /// </summary>
    public bool IsLongLivedPooledProcess =>
        IsPooledProcess && ExpectedRoomName is null;
}
