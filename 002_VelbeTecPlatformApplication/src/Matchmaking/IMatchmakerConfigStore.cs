using VelbeTec.Platform.Domain.Matchmaking;

namespace VelbeTec.Platform.Application.Matchmaking;

/// <summary>Matchmaker criteria configs port (first match wins per (project, env)). Bodies are
/// never mutated — edits and the lazy activity-window step mint the next immutable version. Slugs
/// for lock identity and room-type dereferences are resolved by the service on full reads.</summary>
public interface IMatchmakerConfigStore
{
    /// <summary>
    /// Offset paging by skip and take. Rows added or deleted between pages can shift what a later
    /// page returns.
    /// </summary>
    Task<IReadOnlyList<MatchmakerConfig>> ListPageAsync(string projectId, string env, int skip, int take, CancellationToken ct);
    Task<MatchmakerConfig?> FindAsync(string projectId, string env, string configId, CancellationToken ct);
    Task<MatchmakerConfig?> FindByNameAsync(string projectId, string env, string name, CancellationToken ct);
    Task<IReadOnlyList<MatchmakerConfig>> ListByProjectEnvAsync(string projectId, string env, CancellationToken ct);
    /// <summary>Insert a new version row of an existing name lineage. For a brand-new name the
    /// service stamps the full reservation (name claimed with a fresh id across the project's
    /// envs AND this env's draft live_configs ref) before calling this — an even-set Set whose
    /// extra member is the generated id cannot be the conflict case.</summary>
    Task AddAsync(MatchmakerConfig config, CancellationToken ct);
    /// <summary>Overwrite in place — active flip / deactivate only (ship slice only).</summary>
    Task ReplaceAsync(MatchmakerConfig config, CancellationToken ct);
    /// <summary>
    /// Takes the config id alone, with no project or env. The caller must already have checked the
    /// row belongs to the scope it is acting for.
    /// </summary>
    Task DeleteAsync(string configId, CancellationToken ct);
    /// <summary>Drop one RoomType slug from every criteria expression in the env.</summary>
    Task<int> RemoveRoomTypeLinkAsync(string projectId, string env, string functionSlug, CancellationToken ct);
}
