using System.Collections.Generic;

namespace VelbeTec.Platform.Application.WorldMaps;

/// <summary>
/// 最小アサインメント。
/// </summary>
public sealed record ChunkAssignment(
    string RoomName,
    int Revision,
    string ServerId,
    IReadOnlyList<string> Chunks,
    IReadOnlyList<ChunkNeighbour> Neighbours
);

/// <summary>
/// アサイン済みチャンクから見た、境界共有の隣接エントリ（自室／相手室内のチャンク）。
/// </summary>
public sealed record ChunkNeighbour(
    string ChunkId,
    IReadOnlyList<string> Borders,
    string ServerId,
    string State,
    string RoomName,
    string ConnectJson,
    string? PeerJson = null
);
