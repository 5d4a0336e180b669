/*
 * Data shapes for pushing a whole schema from code and reporting what happened. A push bundles
 * enums, entities and parts, each wrapped with a CodeKey next to the ordinary input shape, plus
 * the revision token the caller last read. The result gives a migration id and status, counts per
 * category, an id map keyed by those same CodeKeys, warnings, operations and a dry-run flag.
 */
namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// Pairs a CodeKey with the unchanged entity input, so a push reuses the same shape as
/// single-entity edits.
/// </summary>
public sealed record CodeEntityInputDto
{
    [System.ComponentModel.Description(
        "Stable key this entity carries in code — used to match a rename across pushes instead of matching by name.")]
    public string CodeKey { get; init; } = string.Empty;

    [System.ComponentModel.Description(
        "The entity's shape, exactly as create_entity/update_entity accept it.")]
    public EntityInputDto Entity { get; init; } = new();
}

/// <summary>
/// Same pairing as for entities, with the part input shape.
/// </summary>
public sealed record CodePartInputDto
{
    [System.ComponentModel.Description(
        "Stable key this part carries in code — used to match a rename across pushes instead of matching by name.")]
    public string CodeKey { get; init; } = string.Empty;

    [System.ComponentModel.Description(
        "The part's shape, exactly as create_part/update_part accept it.")]
    public PartInputDto Part { get; init; } = new();
}

public sealed record CodeSchemaPushDto
{
    /// <summary>
    /// Each list defaults to empty, so a push that leaves out a category reads as declaring none of
    /// it rather than null.
    /// </summary>
    [System.ComponentModel.Description(
        "Enums this code push declares. Applied BEFORE parts and entities so " +
        "an enum-typed field's target resolves in the same push.")]
    public IReadOnlyList<CodeEnumInputDto> Enums { get; init; } = [];

    [System.ComponentModel.Description(
        "Entities this code push declares.")]
    public IReadOnlyList<CodeEntityInputDto> Entities { get; init; } = [];

    [System.ComponentModel.Description(
        "Parts this code push declares, in any order: a part that includes " +
        "another part of the same push is applied after it, and parts that " +
        "include each other in a cycle are refused with 422 validation_failed.")]
    public IReadOnlyList<CodePartInputDto> Parts { get; init; } = [];

    [System.ComponentModel.Description(
        "The whole-schema revision token last read from get_schema_overview. " +
        "Required — a stale value is refused with 412 precondition_failed " +
        "before anything is written.")]
    public string ExpectedRevision { get; init; } = string.Empty;
}

/// <summary>What the apply step did, as a count for each category.</summary>
public sealed record ApplySchemaStateCountsDto(int Enums, int Parts, int Entities);

/// <summary>Maps every CodeKey in the matching push list to the id this
/// version now carries it under, so the caller can adopt ids returned for
/// the first time.</summary>
public sealed record ApplySchemaStateIdMapDto(
    IReadOnlyDictionary<string, string> Enums,
    IReadOnlyDictionary<string, string> Parts,
    IReadOnlyDictionary<string, string> Entities);

/// <summary>
/// Combines the counts and id map with the migration's warnings, operations and compatibility flag.
/// AppliedAt is nullable, so a result can carry no apply time.
/// </summary>
public sealed record ApplySchemaStateResultDto(
    string MigrationId,
    string Status,
    ApplySchemaStateCountsDto Counts,
    ApplySchemaStateIdMapDto IdMap,
    bool BreaksCompatibility,
    IReadOnlyList<MigrationWarningDto> Warnings,
    IReadOnlyList<MigrationOperationDto> Operations,
    DateTime? AppliedAt,
    bool DryRun);
