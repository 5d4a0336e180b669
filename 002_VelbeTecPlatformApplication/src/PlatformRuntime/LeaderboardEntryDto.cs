namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>A9 — one ranked leaderboard row (FnPlayload_v1 §3.2).</summary>
/// <param name="Rank">1-indexed rank within the channel.</param>
/// <param name="PlayerId">Player identifier.</param>
/// <param name="DisplayName">Player display name.</param>
/// <param name="Score">Recorded score.</param>
/// <param name="RecordedAt">When the score was recorded (ISO-8601 UTC on the wire).</param>
public sealed record LeaderboardEntryDto(
    int Rank,
    string PlayerId,
    string DisplayName,
    long Score,
    DateTime RecordedAt);
