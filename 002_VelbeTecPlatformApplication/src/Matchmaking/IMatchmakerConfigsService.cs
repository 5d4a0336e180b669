/*
 * Service contract for matchmaker configs within one project and env: cursor-paged listing,
 * create, get, patch and delete, with patch and delete taking an optional ifMatch value.
 */
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Matchmaking;

public interface IMatchmakerConfigsService
{
    Task<Page<MatchmakerConfigDto>> ListAsync(string projectId, string env, string? cursor, int limit, CancellationToken ct);
    Task<MatchmakerConfigDto> CreateAsync(string projectId, string env, MatchmakerConfigCreateRequest req, CancellationToken ct);
    Task<MatchmakerConfigDto> GetAsync(string projectId, string env, string configId, CancellationToken ct);
    /// <summary>
    /// The patch is a loose name-to-value map, so a key mapped to null differs from an absent key.
    /// </summary>
    Task<MatchmakerConfigDto> PatchAsync(string projectId, string env, string configId, IReadOnlyDictionary<string, object?> patch, string? ifMatch, CancellationToken ct);
    Task DeleteAsync(string projectId, string env, string configId, string? ifMatch, CancellationToken ct);
}
