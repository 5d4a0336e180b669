using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Functions;
using VelbeTec.Platform.Application.Schemas;

namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>Example projects are read-only — the interface carries <see cref="ExampleLockedAttribute"/>; schema reads
/// opt out with <see cref="ExampleAllowedAttribute"/>.</summary>
[ExampleLocked]
public interface ISchemaService
{
    /// <summary>Full definition set of an env: enums, parts, entities, tables (+projection), rules.</summary>
    [ExampleAllowed]
    Task<SchemaOverviewDto> GetOverviewAsync(string projectId, string env, CancellationToken ct);
    /// <summary>Overview cut by <paramref name="filter"/>; null = everything.</summary>
    [ExampleAllowed]
    Task<SchemaOverviewDto> GetOverviewAsync(string projectId, string env, SchemaOverviewFilter? filter, CancellationToken ct);
    /// <summary>
    /// Carries no ExampleAllowed, so creating, patching or deleting enums is blocked on example
    /// projects.
    /// </summary>
    Task<EnumDefDto> CreateEnumAsync(string projectId, string env, EnumInputDto req, CancellationToken ct);
    [ExampleAllowed]
    Task<EnumDefDto?> GetEnumAsync(string projectId, string env, string enumId, CancellationToken ct);
    /// <summary>
    /// Patch and get return nullable definitions, while create does not, so callers must handle
    /// null.
    /// </summary>
    Task<EnumDefDto?> PatchEnumAsync(string projectId, string env, string enumId, EnumInputDto req, CancellationToken ct);
    Task DeleteEnumAsync(string projectId, string env, string enumId, CancellationToken ct);
    /// <summary>
    /// Part writes follow the same example lock as enums. Only GetPartAsync is marked
    /// ExampleAllowed.
    /// </summary>
    Task<PartDefDto> CreatePartAsync(string projectId, string env, PartInputDto req, CancellationToken ct);
    [ExampleAllowed]
    Task<PartDefDto?> GetPartAsync(string projectId, string env, string partId, CancellationToken ct);
    Task<PartDefDto?> PatchPartAsync(string projectId, string env, string partId, PartInputDto req, CancellationToken ct);
    Task DeletePartAsync(string projectId, string env, string partId, CancellationToken ct);
    /// <summary>
    /// Entity writes are locked on example projects. GetEntityAsync is the only allowed entity
    /// call.
    /// </summary>
    Task<EntityDefDto> CreateEntityAsync(string projectId, string env, EntityInputDto req, CancellationToken ct);
    [ExampleAllowed]
    Task<EntityDefDto?> GetEntityAsync(string projectId, string env, string entityId, CancellationToken ct);
    /// <summary>PATCH /entities/{id}: shallow patch — omitted fields keep current values.</summary>
    Task<EntityDefDto?> PatchEntityAsync(string projectId, string env, string entityId, EntityInputDto req, CancellationToken ct);
    /// <summary>
    /// Unlike the code push below, this is an explicit delete.
    /// </summary>
    Task DeleteEntityAsync(string projectId, string env, string entityId, CancellationToken ct);
    /// <summary>Code→schema push, REDUCE-ONLY: the code side declares its part/struct needs each boot; this reconciles toward the union WITHOUT deleting anything.
    /// Idempotent every boot.</summary>
    Task<SchemaOverviewDto> PushSchemaFromCodeAsync(string projectId, string env, CodeSchemaPushDto req, CancellationToken ct);
    [ExampleAllowed]
    Task<Page<MigrationDto>> ListMigrationsAsync(string projectId, string env, MigrationsFilter f, CancellationToken ct);
    /// <summary>
    /// The only schema write that requires an OperatorRef actor, which is not optional here.
    /// </summary>
    Task<MigrationDto> CreateMigrationAsync(string projectId, string env, MigrationCreateDto req, OperatorRef actor, CancellationToken ct);
    [ExampleAllowed]
    Task<IReadOnlyList<UsageEntryDto>> GetUsagesAsync(string projectId, string env, string kind, string id, CancellationToken ct);
    [ExampleAllowed]
    Task<MigrationDto?> GetMigrationAsync(string projectId, string env, string migrationId, CancellationToken ct);
    /// <summary>
    /// Plan, apply and cancel lack ExampleAllowed. Example projects can list and read migrations
    /// but cannot run them.
    /// </summary>
    Task<MigrationDto?> PlanMigrationAsync(string projectId, string env, string migrationId, CancellationToken ct);
    Task<MigrationDto?> ApplyMigrationAsync(string projectId, string env, string migrationId, CancellationToken ct);
    Task<MigrationDto?> CancelMigrationAsync(string projectId, string env, string migrationId, CancellationToken ct);
}
