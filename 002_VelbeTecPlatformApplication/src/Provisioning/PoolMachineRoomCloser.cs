using VelbeTec.Platform.Application.Matchmaking;

namespace VelbeTec.Platform.Application.Provisioning;

/// <summary>
/// Retires every live match room registered against a machine, so its players are bounced to matchmaking
/// BEFORE the host is destroyed.
/// <para>
/// Built for elastic retirement: without it, destroying a host with rooms still on it died on the 10s
/// room-ready deadman (<c>room_never_ready</c>) while the committed burst connections sat looking for a match.
/// Shared so the retirement reconciler and machine cleanup close rooms one way rather than each re-deriving it.
/// </para>
/// </summary>
public sealed class PoolMachineRoomCloser
{
    /// <summary>
    /// The four optional dependencies each gate one teardown step. A closer built with only the
    /// registry just unregisters rooms.
    /// </summary>
    private readonly IRoomRegistry rooms;
    private readonly IReservationStore? reservations;
    private readonly IPlayerRoomAffinityStore? affinity;
    private readonly IRoomParticipantStore? participants;
    private readonly IProcessStopGateway? processStops;

    public PoolMachineRoomCloser(IRoomRegistry rooms, IReservationStore? reservations = null,
        IPlayerRoomAffinityStore? affinity = null, IRoomParticipantStore? participants = null,
        IProcessStopGateway? processStops = null)
    {
        this.rooms = rooms;
        this.reservations = reservations;
        this.affinity = affinity;
        this.participants = participants;
        this.processStops = processStops;
    }

    /// <summary>
    /// Close every room registered against <paramref name="machineId"/> in the env. Returns the closed room
    /// names (empty when the machine hosted none).
    /// <para>
    /// The caller owns provider confirmation: <b>a row whose destroy did not CONFIRM must not be passed
    /// here</b>, because closing a room that is still on a running process strands its players on a host
    /// nobody manages — the same data-loss class as destroying a host with rooms still on it.
    /// </para>
    /// </summary>
    public async Task<IReadOnlyList<string>> CloseAllAsync(string projectId, string env, string machineId,
        DateTime now, CancellationToken ct)
    {
        IReadOnlyList<RoomEntry> live = await rooms.ListForEnvAsync(projectId, env, ct);
        // The filter runs in memory over every room in the env. HostOf falls back to the instance
        // id, so a room without a machine id matches when its instance id equals machineId.
        List<RoomEntry> onIt = live
            .Where(r => string.Equals(HostOf(r), machineId, StringComparison.Ordinal))
            .ToList();

        List<string> closed = new(onIt.Count);
        foreach (RoomEntry room in onIt)
        {
            // Teardown runs before RemoveAsync. If any step throws, the room stays registered, and
            // a later call lists it and retries.
            await ForgetAsync(room.Scope, room.RoomName, now, ct);
            // Stop the process BEFORE unregistering — the stop request still needs the room's machine.
            if (room.MachineId is { } hostMachine && processStops is not null)
            {
                // Rooms matched only through their instance id get no stop request.
                await processStops.TryStopProcessAsync(room.Scope, hostMachine, room.RoomName,
                    "machine_retired", ct);
            }
            // The result is ignored, so a room already gone is still reported as closed.
            await rooms.RemoveAsync(room.Scope, room.RoomName, ct);
            closed.Add(room.RoomName);
        }
        return closed;
    }

    /// <summary>
    /// Close every room registered against <b>instance</b> <paramref name="instanceId"/> in the
    /// env. This is the orphaned-room sweep for a machine that is already GONE from the provider
    /// (destroyed out-of-band or never confirmed).
    /// Returns the closed room names.
    /// </summary>
    public async Task<IReadOnlyList<string>> CloseForInstanceAsync(string projectId, string env, string instanceId,
        DateTime now, CancellationToken ct)
    {
        IReadOnlyList<RoomEntry> live = await rooms.ListForEnvAsync(projectId, env, ct);
        // This matches on instance id alone, not HostOf, so rooms that also carry a machine id are
        // included.
        List<RoomEntry> onIt = live.Where(r => string.Equals(r.InstanceId, instanceId, StringComparison.Ordinal)).ToList();

        // No process stop is sent, since the machine is already gone from the provider.
        foreach (RoomEntry room in onIt)
        {
            await ForgetAsync(room.Scope, room.RoomName, now, ct);
            await rooms.RemoveAsync(room.Scope, room.RoomName, ct);
        }
        return onIt.Select(r => r.RoomName).ToList();
    }

    /// <summary>
    /// Close a SINGLE named room — the same affinity + reservation + registry teardown the bulk closes
    /// do, one room at a time (projection heal, <c>m.room.close</c>). Returns false when the room was
    /// already gone, so a repeated close is a safe no-op.
    /// </summary>
    public async Task<bool> CloseRoomAsync(RoomScope scope, string roomName, DateTime now, CancellationToken ct)
    {
        // Teardown runs even when the room is already unregistered, so a repeated close still
        // clears leftover tickets and links.
        await ForgetAsync(scope, roomName, now, ct);
        return await rooms.RemoveAsync(scope, roomName, ct);
    }

    private async Task ForgetAsync(RoomScope scope, string roomName, DateTime now, CancellationToken ct)
    {
        // The clock value is relabelled as UTC, not converted: a reading of 14:00 of any kind
        // becomes 14:00+00:00.
        DateTimeOffset at = new(DateTime.SpecifyKind(now, DateTimeKind.Utc));
        if (reservations is not null)
        {
            // Void the room's pending tickets so a client that resubmits lands on new capacity
            // rather than "reconnecting" into a room that no longer exists.
            await reservations.VoidForRoomAsync(scope, roomName, "room_closed", at, ct);
        }
        if (affinity is not null)
        {
            await affinity.RemoveForRoomAsync(scope, roomName, ct);
        }
        if (participants is not null)
        {
            // Roster mirrors the room's life: a closed room must not linger as a place to
            // locate a player — a search would reconnect them into a corpse.
            await participants.RemoveForRoomAsync(scope, roomName, ct);
        }
    }

    /// <summary>The machine a room's process runs on, falling back to its instance.</summary>
    public static string? HostOf(RoomEntry room) => room.MachineId ?? room.InstanceId;
}
