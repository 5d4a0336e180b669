namespace VelbeTec.Platform.Application.Schemas;

using VelbeTec.Platform.Domain.Schemas;

/// <summary>Durable intents to converge one schema apply, so an apply that failed midway can be retried
/// later.</summary>
public interface ISchemaApplyIntentStore
{
    /// <summary>Persist a freshly recorded <see cref="SchemaApplyIntentStatus.Pending"/> intent.</summary>
    Task AddAsync(SchemaApplyIntent intent, CancellationToken ct);

    /// <summary>The intent for one operation, or null.</summary>
    Task<SchemaApplyIntent?> FindByOperationAsync(
        string projectId, string env, string operationId, CancellationToken ct);

    /// <summary>Replace an intent after a replay attempt. Returns false when the document moved under the caller.</summary>
    Task<bool> TryUpdateAsync(SchemaApplyIntent intent, CancellationToken ct);

    /// <summary>Remove every intent of an env. Returns how many were removed.</summary>
    Task<int> DeleteEnvAsync(string projectId, string env, CancellationToken ct);
}
