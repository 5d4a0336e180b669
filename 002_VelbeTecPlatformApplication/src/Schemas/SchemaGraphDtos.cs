using VelbeTec.Platform.Domain.Schemas;

namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// Canonical entity tuple: the entity definition and an optional example data row that
/// conforms to it.
/// </summary>
public sealed record EntityWithExampleDto(
    EntityDefDto Entity,
    IReadOnlyDictionary<string, object?> ExampleRecord);

/// <summary>Where an entity is used in the modeled system.</summary>
public sealed record UsageEntryDto(
    string OwnerKind,
    string OwnerId,
    string OwnerName,
    string FieldName,
    string LinkKind,
    string Cardinality);

/// <summary>A migration operation and the schema object it changes.</summary>
public sealed record MigrationOperationDto(
    string Op,
    string TargetKind,
    string TargetId,
    string? FieldId,
    IReadOnlyDictionary<string, object?> Payload);

/// <summary>A schema-safety warning.</summary>
public sealed record MigrationWarningDto(string Code, string Message, string TargetId);

/// <summary>Advisory estimate of the migration's effect.</summary>
public sealed record MigrationImpactDto(
    int RowsAffectedEstimate,
    bool RequiresBackfill,
    bool BreaksCompatibility,
    IReadOnlyList<MigrationWarningDto> Warnings);
