/*
 * Input records for creating or updating schema parts and entities, where System.ComponentModel
 * Description attributes carry the per-field documentation. Reference-typed members default to an
 * empty string or empty list, so a payload that omits them yields empty values rather than null.
 * The nullable flags and policies keep an omitted value distinct from an explicit one. Both
 * records share the FieldInputDto list shape for their fields.
 */
using System.ComponentModel;

namespace VelbeTec.Platform.Application.Schemas;

/// <summary>Part create/update input (JSON field <c>fields</c>).</summary>
public sealed record PartInputDto
{
    /// <summary>
    /// Defaults to empty rather than null; the PascalCase convention is only described, not checked
    /// here.
    /// </summary>
    [Description("Part name (PascalCase by convention).")] public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Array.Empty gives a shared zero-length list, so an omitted fields key reads as no fields.
    /// </summary>
    [Description("Fields making up the part (only name + type required on each).")]
    public IReadOnlyList<FieldInputDto> Fields { get; init; } = Array.Empty<FieldInputDto>();

    [Description("Optional human-readable description.")] public string? Description { get; init; }
}

/// <summary>Entity create/update input (JSON field <c>fields</c>).</summary>
public sealed record EntityInputDto
{
    [Description("Entity name (PascalCase, plural).")] public string Name { get; init; } = string.Empty;

    [Description("Fields making up the entity (only name + type required on each).")]
    public IReadOnlyList<FieldInputDto> Fields { get; init; } = Array.Empty<FieldInputDto>();

    /// <summary>
    /// Nullable so that an omitted flag (null) can be told apart from an explicit false.
    /// </summary>
    [Description("If true, the entity holds exactly one row (config table), created on its first read from the field defaults. Default false. A singleton needs a default on every required or primary field and cannot have a required list field (400 singleton_field_needs_default), cannot also be owned_by player (400 singleton_player_owned), and a table that already holds rows cannot become one (409 conflict).")]
    public bool? Singleton { get; init; }

    [Description("Optional human-readable description.")] public string? Description { get; init; }

    /// <summary>
    /// Either form is accepted as a plain string; nothing in this record tells a name from an fld_
    /// id.
    /// </summary>
    [Description("Field that stands in for a row wherever this entity is referenced — the field NAME or its id (fld_…). Optional; omit/null to auto-resolve.")]
    public string? DisplayField { get; init; }

    [Description("Player-ownership: 'player' marks the entity player-owned (adds an owner_player_id column). Omit/null for a project-shared entity.")]
    public EntityOwnedBy? OwnedBy { get; init; }

    /// <summary>
    /// The record sets no default itself; null stays null until it is resolved against OwnedBy.
    /// </summary>
    [Description("Read policy for an owned entity: 'owner' | 'public'. Defaults to 'owner' when owned.")]
    public EntityReadAccess? Read { get; init; }

    /// <summary>
    /// The type allows null, so the mandatory-when-owned rule in the description is not enforced by
    /// this record itself.
    /// </summary>
    [Description("GDPR lifecycle when the owning player is deleted: 'cascade-delete' | 'restrict' | 'anonymise'. Mandatory when the entity is player-owned.")]
    public OnPlayerDeletePolicy? OnPlayerDelete { get; init; }

    [Description("RESERVED — do not set. Any value is rejected at publish (400 reserved_field_on_player_merge).")]
    public string? OnPlayerMerge { get; init; }

    /// <summary>
    /// Null and false both mean declared columns only, per the stated default.
    /// </summary>
    [Description("Opt-in schema-less/raw per-field mode (Story 1.7, PSV-1928): when true, a record on this entity may carry additional fields the schema does not declare, alongside its declared columns. Default false. Raw fields are never indexable/filterable/subscribable-by-field — only by record id.")]
    public bool? AllowRawFields { get; init; }

    /// <summary>
    /// Table-level authority flags per subject. Omitted on create resolves to the default
    /// (client fully closed, server/backend fully open); omitted on update = unchanged.
    /// </summary>
    [Description("Table-level authority flags per subject {client, server, backend}, each {read, write} (ADR-020/ADR-027). Omitted on create = defaults: client fully closed (read: false, write: false), server/backend fully open. Provided acl replaces all six flags — a missing subject or flag falls back to its default. Omitted on update = current flags unchanged. Enforced on the runtime data plane: 403 table_read_forbidden / 403 table_write_forbidden (Write = create, update AND delete). Operator plane and platform services are outside this model.")]
    public EntityAclInputDto? Acl { get; init; }
}
