namespace VelbeTec.Platform.Application.Provisioning;

using VelbeTec.Platform.Application.Matchmaking;

/// <summary>Capability and method names a launcher declares or is called with.</summary>
public static class LauncherCapabilities
{
    /// <summary>
    /// Exact wire strings. Syncs and PinsImages test a launcher's declarations against MachineSync
    /// and PinnedImages.
    /// </summary>
    public const string MachineSync = "machine_sync";
    public const string MachineSettings = "machine_settings";
    public const string PinnedImages = "pinned_images";
    /// <summary>
    /// Same string as MachineSync: the declared capability and the called method share one name, so
    /// changing one alone makes them disagree.
    /// </summary>
    public const string SyncMethod = "machine_sync";
    public const string RunProcessMethod = "run_process";
}

/// <summary>Reconcile/management seam between <see cref="IMachinePoolService"/> and the coordinator's exposed
/// launcher. The launcher exposes <c>machine_sync</c>, the idempotent directive the coordinator drives a
/// machine toward, and <c>machine_settings</c>. It is the server-facing dispatch (coordinator → an enrolled
/// launcher).</summary>
public interface ILauncherGateway
{
    /// <summary>Whether the machine's launcher declared <see cref="LauncherCapabilities.MachineSync"/>.</summary>
    bool Syncs(RoomScope scope, string machineId);

    /// <summary>Converge one machine toward the directive: the per-tick reconcile that drives each
    /// <see cref="VelbeTec.Platform.Domain.Provisioning.PoolMachine"/>'s share of the pool.
    /// Returns null when the machine isn't connected or the call fails — the caller leaves the machine as it
    /// is and retries next tick.</summary>
    Task<LauncherSyncReport> SyncAsync(RoomScope scope, string machineId, string wantedImageRef,
        int roomsPerMachine, string launcherImageRef, CancellationToken ct);

    /// <summary>Run a process on the machine. Returns false when the machine isn't connected or the launcher
    /// rejects the command.</summary>
    Task<bool> RunProcessAsync(RoomScope scope, string machineId, LauncherProcessStart start, CancellationToken ct);

    /// <summary>Stop one running room. Returns false when the machine isn't connected or the launcher rejects
    /// the command.</summary>
    Task<bool> StopRoomProcessAsync(RoomScope scope, string machineId, string roomName, string cause, CancellationToken ct);

    /// <summary>Whether the machine's launcher declared <see cref="LauncherCapabilities.PinnedImages"/>.</summary>
    bool PinsImages(RoomScope scope, string machineId);
}
