/*
 * One profile row: an Id, a string-keyed Data map with nullable values, and creation and update
 * timestamps.
 */
namespace VelbeTec.Platform.Application.Players;

public sealed record PlayerOwnedProfileRowDto(string Id, IReadOnlyDictionary<string, object?> Data, DateTime CreatedAt,
                                         DateTime UpdatedAt);
