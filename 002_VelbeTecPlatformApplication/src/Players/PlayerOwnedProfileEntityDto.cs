namespace VelbeTec.Platform.Application.Players;

/// <summary>One data entity the player owns, projected for the player's profile:
/// the entity's id and name, its read mode, the total row count, the current page
/// of rows, and an optional cursor for the next page.</summary>
public sealed record PlayerOwnedProfileEntityDto(
    string EntityId, string Entity, string Read, long TotalCount,
    IReadOnlyList<PlayerOwnedProfileRowDto> Rows,
    string? NextCursor = null);
