using VelbeTec.Platform.Domain.Matchmaking;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>
/// Room Configurations port (DESIGN.md §4.8.2). Stores the ship-slice active row per function id;
/// compile writes must not overwrite ship-slice authored rows.
/// </summary>
public interface IRoomConfigurationStore
{
    Task<RoomConfiguration?> FindByFunctionIdAsync(string functionId, CancellationToken ct);
    Task<RoomConfiguration?> FindBySlugAsync(string projectId, string env, string functionSlug, CancellationToken ct);
    /// <summary>
    /// Inserts or replaces in one call, so the caller does not need to check for an existing row.
    /// </summary>
    Task UpsertAsync(RoomConfiguration config, CancellationToken ct);
    /// <summary>
    /// The bool tells a caller whether a row was actually removed.
    /// </summary>
    Task<bool> DeleteAsync(string functionId, CancellationToken ct);
}
