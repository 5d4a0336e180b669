namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>A9 — one leaderboard row joined with the player's display name (FnPlayload_v1 §3.2).</summary>
/// <param name="PlayerId">Player identifier.</param>
/// <param name="DisplayName">Player display name.</param>
/// <param name="Score">Recorded score.</param>
/// <param name="RecordedAt">When the score was recorded (ISO-8601 UTC on the wire).</param>
public sealed record ScoreEntryDto(string PlayerId, string DisplayName, long Score, DateTime RecordedAt);
