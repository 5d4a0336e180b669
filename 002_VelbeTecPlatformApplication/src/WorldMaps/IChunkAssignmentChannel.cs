using VelbeTec.Platform.Application.Matchmaking;

namespace VelbeTec.Platform.Application.WorldMaps;

/// <summary>
/// The push side of a world-map cursor advance: delivers an already-built
/// <see cref="ChunkAssignment"/> to one instance over the coordination carrier.
/// </summary>
public interface IChunkAssignmentChannel
{
    /// <returns>True if the envelope was sent; false if the send was suppressed
    /// or the carrier is unavailable.</returns>
    Task<bool> SendIfChangedAsync(
        RoomScope scope, string instanceId, ChunkAssignment assignment,
        CancellationToken ct);
}
