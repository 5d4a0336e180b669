/*
 * Immutable record describing one link conflict, where a provider subject is tied to both PlayerId
 * and OtherPlayerId.
 */
using System.Runtime.CompilerServices;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerLinkConflictDto(
    string Id,
    string Provider,
    string Subject,
    string PlayerId,
    string OtherPlayerId,
    string Status,
    DateTime FirstSeenAt,
    DateTime LastSeenAt,
    int Occurrences,
    DateTime? ResolvedAt,
    string? Resolution,
    UserRefDto? ResolvedBy,
    string? ResolutionNote
);
