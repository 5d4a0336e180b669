/*
 * Immutable wrapper that exposes leaderboard entries only as a read-only list.
 */
namespace VelbeTec.Platform.Application.PlatformRuntime;

using System.Collections.Generic;

public sealed record LeaderboardResponse(IReadOnlyList<LeaderboardEntryDto> Entries);
