using VelbeTec.Platform.Application.Matchmaking;

namespace VelbeTec.Platform.Application.WorldMaps;

/// <summary>
/// The quiesce-then-release close choreography. Marks the registry row closing first, then asks
/// the home server to drop its Room with the bounded requested→destroyed grace; when that is not
/// acknowledged it escalates to the StopProcess kill lane.
/// </summary>
public sealed class WorldRoomCloser(
    IRoomRegistry rooms,
    IRoomOperatorGateway? roomCloser = null,
    IProcessStopGateway? processStops = null,
    Func<DateTimeOffset>? now = null)
{
    /// <summary>The requested→destroyed grace — how long the graceful close waits before the
    /// kill lane fires.</summary>
    public static readonly TimeSpan CloseTimeout = TimeSpan.FromSeconds(5);

    private readonly Func<DateTimeOffset> _now = now ?? (() => DateTimeOffset.UtcNow);

    /// <summary>Close the room if it is still ours and still live: null when the row was already
    /// gone or already closing (another owner's close — not ours to escalate); otherwise the
    /// server's answer (NoResponse when no healthy instance is wired).</summary>
    public async Task<RoomServerAck?> CloseAsync(RoomScope scope, string roomName, CancellationToken ct)
    {
        var room = await rooms.GetAsync(scope, roomName, ct);
        // Missing or already closing means another close owns it, so there is no escalation.
        if (room is null || room.Closing)
        {
            return null;
        }
        // False means another caller marked it after the read; that caller owns the close.
        if (!await rooms.MarkClosingAsync(scope, roomName, _now(), ct))
        {
            return null;
        }
        // Without a gateway or instance the result stays NoResponse, so the kill lane still runs
        // when a machine is known.
        var ack = RoomServerAck.NoResponse;
        if (roomCloser is not null && room.InstanceId is { } instanceId)
        {
            ack = await roomCloser.CloseRoomAsync(scope, instanceId, roomName, CloseTimeout, ct);
        }
        // Anything short of Confirmed falls back to stopping the process.
        if (ack is not RoomServerAck.Confirmed && room.MachineId is { } machineId && processStops is not null)
        {
            await processStops.TryStopProcessAsync(scope, machineId, roomName, "room_closed", ct);
        }
        return ack;
    }
}
