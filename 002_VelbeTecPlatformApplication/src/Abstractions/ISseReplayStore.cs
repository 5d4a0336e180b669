using VelbeTec.Platform.Domain.Operations;

namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>SSE Last-Event-ID replay buffer accessor. Append captures every emit; prune enforces
/// retention on the write path (no separate sweeper).</summary>
public interface ISseReplayStore
{
    /// <summary>GET by stream key in seq asc. Empty array if buffer never written for the key.</summary>
    Task<IReadOnlyList<SseReplayEntry>> ListForStreamAsync(string streamKey, CancellationToken ct);

    /// <summary>Append + reap entries with CreatedAt &lt; olderThan.</summary>
    Task AppendAndReapAsync(SseReplayEntry entry, DateTime olderThan, CancellationToken ct);
}
