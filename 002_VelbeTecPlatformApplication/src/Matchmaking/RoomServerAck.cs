namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// The tri-state ack a room server gives to an operator command; <see cref="RoomServerAckWire"/>
/// maps it to its wire string.
/// </summary>
public enum RoomServerAck
{
    /// <summary>The server acknowledged the command.</summary>
    Confirmed,

    /// <summary>No live instance or gateway can take the command.</summary>
    NotSupported,

    /// <summary>The server did not answer within the timeout.</summary>
    NoResponse,
}
