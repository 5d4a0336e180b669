using System.ComponentModel;
using System.Text.Json;
using VelbeTec.Platform.Domain.Schemas;

namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// Write shape for field input. A field sent WITH an <see cref="Id"/> is updated in
/// place; one sent without is matched to an existing field by NAME and only
/// creates one on a miss, so a field list re-sent without ids is an edit, not a
/// drop-and-re-add.
/// </summary>
public sealed record FieldInputDto
{
    /// <summary>
    /// Initialised to an empty string, so a payload that omits the name gives an empty name here
    /// rather than null.
    /// </summary>
    [Description("Field name (verbatim). Only name + type are required on a field.")]
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Not nullable, so a payload that omits the type carries FieldType's default value, and that
    /// absence cannot be told apart from an explicit choice of that value.
    /// </summary>
    [Description("Field data type (text, integer, boolean, enum, reference, relation, inclusion, …).")]
    public FieldType Type { get; init; }

    [Description("Existing field id (fld_…) to update in place. Optional: a field sent without an id is matched to an existing field by NAME, and only creates a new field when no name matches — so a field list re-sent without ids is an edit, not a drop-and-re-add.")]
    public string? Id { get; init; }

    /// <summary>
    /// This and the three flags below are nullable so that an omitted flag stays distinct from an
    /// explicit false, even though both are described as meaning false.
    /// </summary>
    [Description("If true, this field is the primary key. Default false.")]
    public bool? Primary { get; init; }

    [Description("If true, the field is required (non-null). Default false.")]
    public bool? Required { get; init; }

    [Description("If true, values must be unique across rows. Default false.")]
    public bool? Unique { get; init; }

    [Description("If true, index this field for faster filtering. Default false.")]
    public bool? Indexed { get; init; }

    [Description("Default value (as a string), applied when a row omits this field.")]
    public string? Default { get; init; }

    [Description("For enum/reference/relation/inclusion types: the target element's NAME or id (enum, entity, or part per type). See schema-contract.md §2.")]
    public string? Target { get; init; }

    /// <summary>
    /// Nullable, so an omitted cardinality stays distinct from 'one'. The distinction matters
    /// because json refuses any cardinality, and other scalar types refuse 'one'.
    /// </summary>
    [Description("For reference/relation/inclusion fields: 'one' or 'many'. On any OTHER type except json, 'many' declares a LIST of that scalar (type 'text' + cardinality 'many' = list of strings, stored as a native array, filterable by membership); 'one' is refused there, and json may not declare a cardinality at all. A scalar list may not be unique or primary.")]
    public FieldCardinality? Cardinality { get; init; }

    [Description("For a many-cardinality relation/inclusion: preserve child order. Default false. Carries nothing on a scalar list, which always reads back in the order written.")]
    public bool? Ordered { get; init; }

    [Description("Code-push only: the field's stable key as declared in code, used to match a renamed field to its existing id instead of dropping and re-adding it. Ignored on every other write path.")]
    public string? CodeKey { get; init; }
}

/// <summary>
/// Wire shape of a field on any schema write response.
///
///   <see cref="PendingDeleteAt"/> is when a field awaiting deletion will be removed.
///
///   <see cref="RecoverableUntil"/> is how long that field's data can still be recovered.
/// </summary>
public sealed record FieldDto(
    string Id,
    string Name,
    string Type,
    bool Primary,
    bool Required,
    bool Unique,
    bool Indexed,
    string? Default,
    string? Target,
    string? Cardinality,
    bool Ordered,
    string? CodeKey = null,
    DateTime? PendingDeleteAt = null,
    DateTime? RecoverableUntil = null,
    int WireId = 0);
