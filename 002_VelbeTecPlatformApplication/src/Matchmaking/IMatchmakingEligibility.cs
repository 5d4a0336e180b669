namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// The single matchmaking-eligibility layer for pool operation, instance reservation, and all reservation
/// intents (DESIGN.md §16.2 / §16.3 step 3). Owns the repository read of a project's
/// <c>matchmaking_config</c>, its parsed <see cref="MatchmakingConfig"/> form (room types + cached
/// expressions), and — per <see cref="ISchemaResolver"/> — the parsed rule for every publicly-searchable
/// schema the match-quality recompute evaluates. Consumer roles read this thin reader only and MUST
/// NOT touch the <c>matchmaking_config</c> collection directly.
/// </summary>
public interface IMatchmakingEligibility
{
    /// <summary>
    /// The scope's deployed <see cref="MatchmakingConfig"/>, or <c>null</c> when the project+env has none (or it's corrupt). Cached in
    /// process memory with a <see cref="MatchmakerEligibilityTiming.ConfigCacheTtl"/> TTL. TTL alone is the invalidation mechanism (no
    /// push/change-stream need; DESIGN.md §16.11 step 9), so a newly-deployed config is first visible within one TTL.
    /// </summary>
    Task<MatchmakingConfig?> GetConfigAsync(RoomScope scope, CancellationToken ct);

    /// <summary>
    /// Evict the scoped config cache entry so a caller that just mutated the project's
    /// matchmaking_config (setup-project deploy opts, management-api) sees the next deploy on
    /// its next read instead of waiting out the TTL window.
    /// </summary>
    void Invalidate(string projectId, string env, string functionSlug);
}
