namespace VelbeTec.Platform.Application.Schemas;

using VelbeTec.Platform.Domain.Schemas;

/// <summary>Storage for typed-schema definitions, scoped to one project environment.</summary>
public interface ITypedSchemaStore
{
    /// <summary>The part with this id in this environment, or null.</summary>
    Task<SchemaPart?> FindPartAsync(string projectId, string env, string partId, CancellationToken ct);

    /// <summary>Every part in this environment.</summary>
    Task<IReadOnlyList<SchemaPart>> ListPartsAsync(string projectId, string env, CancellationToken ct);

    /// <summary>References to every part in this environment.</summary>
    Task<IReadOnlyList<SchemaElementRef>> ListPartRefsAsync(string projectId, string env, CancellationToken ct);

    /// <summary>Insert a part.</summary>
    Task AddPartAsync(SchemaPart part, CancellationToken ct);

    /// <summary>Replace a part document wholesale. False when no part has that id.</summary>
    Task<bool> ReplacePartAsync(SchemaPart part, CancellationToken ct);

    /// <summary>Remove a part. False when no part has that id.</summary>
    Task<bool> RemovePartAsync(string projectId, string env, string partId, CancellationToken ct);

    /// <summary>Every entity in this environment.</summary>
    Task<IReadOnlyList<TableDefinition>> ListEntitiesAsync(string projectId, string env, CancellationToken ct);

    /// <summary>References to every entity in this environment.</summary>
    Task<IReadOnlyList<SchemaElementRef>> ListEntityRefsAsync(string projectId, string env, CancellationToken ct);

    /// <summary>The entity with this id in this environment, or null.</summary>
    Task<TableDefinition?> FindEntityAsync(
        string projectId, string env, string entityId, CancellationToken ct);

    /// <summary>The entity with this name in this environment, or null.</summary>
    Task<TableDefinition?> FindEntityByNameAsync(
        string projectId, string env, string name, CancellationToken ct);

    /// <summary>Insert an entity.</summary>
    Task AddEntityAsync(TableDefinition entity, CancellationToken ct);

    /// <summary>Replace an entity document wholesale. False when no entity has that id.</summary>
    Task<bool> UpdateEntityAsync(TableDefinition entity, CancellationToken ct);

    /// <summary>Remove an entity. False when no entity has that id.</summary>
    Task<bool> RemoveEntityAsync(string projectId, string env, string entityId, CancellationToken ct);

    /// <summary>Apply a signed row-count delta. False when no entity has that id.</summary>
    Task<bool> AdjustRowCountAsync(
        string projectId, string env, string entityId, int delta, DateTime updatedAt, CancellationToken ct);

    // ───────── Enums ─────────

    /// <summary>Every enum in this environment.</summary>
    Task<IReadOnlyList<SchemaEnum>> ListEnumsAsync(string projectId, string env, CancellationToken ct);

    /// <summary>References to every enum in this environment.</summary>
    Task<IReadOnlyList<SchemaElementRef>> ListEnumRefsAsync(string projectId, string env, CancellationToken ct);

    /// <summary>The enum with this id in this environment, or null.</summary>
    Task<SchemaEnum?> FindEnumAsync(string projectId, string env, string enumId, CancellationToken ct);

    /// <summary>
    /// The values of every enum matching <paramref name="enumIds"/>, grouped by id. Missing ids are simply
    /// absent from the result.
    /// </summary>
    Task<IReadOnlyDictionary<string, IReadOnlyList<string>>> GetEnumValuesAsync(
        string projectId, string env, IReadOnlyCollection<string> enumIds, CancellationToken ct);

    /// <summary>Insert an enum.</summary>
    Task AddEnumAsync(SchemaEnum e, CancellationToken ct);

    /// <summary>Replace an enum document wholesale. False when no enum has that id.</summary>
    Task<bool> ReplaceEnumAsync(SchemaEnum e, CancellationToken ct);

    /// <summary>Remove an enum. False when no enum has that id.</summary>
    Task<bool> RemoveEnumAsync(string projectId, string env, string enumId, CancellationToken ct);

    // ───────── saved views ─────────

    /// <summary>Every saved view of the entity.</summary>
    Task<IReadOnlyList<SavedView>> ListViewsAsync(string projectId, string entityId, CancellationToken ct);

    /// <summary>The view with this id under the entity, or null.</summary>
    Task<SavedView?> FindViewAsync(string projectId, string entityId, string viewId, CancellationToken ct);

    /// <summary>Insert a view.</summary>
    Task AddViewAsync(SavedView view, CancellationToken ct);

    /// <summary>Replace a view document wholesale. False when no view has that id.</summary>
    Task<bool> ReplaceViewAsync(SavedView view, CancellationToken ct);

    /// <summary>Remove a view. False when no view has that id.</summary>
    Task<bool> RemoveViewAsync(string projectId, string entityId, string viewId, CancellationToken ct);

    // ───────── Schema migrations ─────────

    /// <summary>Create-or-return the project's schema id.</summary>
    Task<string> EnsureSchemaIdAsync(string projectId, CancellationToken ct);

    /// <summary>One migration by id in this environment, or null.</summary>
    Task<SchemaMigration?> FindMigrationAsync(
        string projectId, string env, string migrationId, CancellationToken ct);

    /// <summary>One page of migrations in this environment, optionally filtered to a status set. The bool is set
    /// when more rows follow the page.</summary>
    Task<(IReadOnlyList<SchemaMigration> Items, bool HasMore)> ListMigrationsAsync(
        string projectId, string env, IReadOnlyCollection<string>? statuses, int offset, int limit,
        CancellationToken ct);

    /// <summary>Insert a migration.</summary>
    Task AddMigrationAsync(SchemaMigration migration, CancellationToken ct);

    /// <summary>Remove an unapplied migration. False when no such row exists.</summary>
    Task<bool> RemoveMigrationAsync(string projectId, string env, string migrationId, CancellationToken ct);

    /// <summary>The highest applied version in this env, or null.</summary>
    Task<int?> MaxAppliedVersionAsync(string projectId, string env, CancellationToken ct);

    /// <summary>Replace an unapplied migration document wholesale. False when the row is missing or changed.</summary>
    Task<bool> TryUpdateMigrationAsync(SchemaMigration migration, CancellationToken ct);

    /// <summary>Lease a migration for an apply attempt. False when it cannot be claimed.</summary>
    Task<bool> TryBeginApplyAsync(
        string projectId,
        string env,
        string migrationId,
        string leaseToken,
        DateTime now,
        DateTime expiresAt,
        CancellationToken ct);

    /// <summary>Write the apply result only if the caller still owns the lease.</summary>
    Task<LeasedWriteOutcome> TryFinishApplyAsync(
        SchemaMigration migration,
        string leaseToken,
        CancellationToken ct);

    /// <summary>Insert a DataJob at submission.</summary>
    Task AddJobAsync(DataJob job, CancellationToken ct);

    /// <summary>
    /// Jobs, like saved views, are keyed without an env, so a job id has to identify one job across
    /// all of the project's environments. Returns null when no job has that id.
    /// </summary>
    Task<DataJob?> FindJobAsync(string projectId, string jobId, CancellationToken ct);
}

/// <summary>Outcome of a lease-guarded write.</summary>
public enum LeasedWriteOutcome
{
    /// <summary>
    /// Returned by TryFinishApplyAsync for a migration leased through TryBeginApplyAsync. Committed
    /// is the only outcome in which the apply result was written: VersionCollision means another
    /// writer committed that version first, and LeaseLost means the caller no longer held the
    /// lease.
    /// </summary>
    Committed,
    /// <summary>Another writer committed the same version first.</summary>
    VersionCollision,
    /// <summary>
    /// The write is not made when the lease token no longer belongs to the caller, for example
    /// after the lease's expiresAt has passed and another attempt claimed it.
    /// </summary>
    LeaseLost
}
