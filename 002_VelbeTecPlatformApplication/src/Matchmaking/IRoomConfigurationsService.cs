using VelbeTec.Platform.Application.Functions;

namespace VelbeTec.Platform.Application.Matchmaking;

public interface IRoomConfigurationsService
{
    /// <summary>
    /// Nullable, so a function without a configuration is a null result rather than an error.
    /// </summary>
    Task<RoomConfigurationDto?> GetAsync(string projectId, string env, string functionId, CancellationToken ct);
    Task<RoomConfigurationDto?> GetBySlugAsync(string projectId, string env, string functionSlug, CancellationToken ct);
    /// <summary>
    /// HTTP PUT write. Returns <c>unset=true</c> when <paramref name="req"/>.Unset is true
    /// (idempotent delete); otherwise upserts and returns the persisted row. The method
    /// validates the function exists, cross-checks canonical limits, and fires the
    /// reserved-type mutation barrier.
    /// </summary>
    Task<RoomConfigurationPutOutcome> PutAsync(string projectId, string env, string functionId, RoomConfigurationPutRequest req, OperatorRef updatedBy, CancellationToken ct);
    /// <summary>
    /// deletedBy is optional here, while PutAsync requires updatedBy.
    /// </summary>
    Task DeleteAsync(string projectId, string env, string functionId, OperatorRef? deletedBy, CancellationToken ct);
}
