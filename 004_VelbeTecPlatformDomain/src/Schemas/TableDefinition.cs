/*
 * Describes one table in a project environment: its name and key, display settings, fields, row
 * count, access settings, metadata, and the wire ids that SchemaWireIds maintains for its fields.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Schemas;

public class TableDefinition : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string SchemaId { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string NameKey { get; set; } = string.Empty;
    public string Color { get; set; } = "#7c5cff";
    public string? Description { get; set; }
    public string? DisplayField { get; set; }
    public List<FieldDefinition> Fields { get; set; } = new();
    public int RowCount { get; set; }
    public bool Singleton { get; set; }
    public string? OwnedBy { get; set; }
    public string? ReadAccess { get; set; }
    public bool AclClientRead { get; set; }
    public bool AclClientWrite { get; set; }
    /// <summary>
    /// By default client access is off and server and backend read and write are on.
    /// </summary>
    public bool AclServerRead { get; set; } = true;
    public bool AclServerWrite { get; set; } = true;
    public bool AclBackendRead { get; set; } = true;
    public bool AclBackendWrite { get; set; } = true;
    public string Scope { get; set; } = "user-space";
    public string Source { get; set; } = "admin";
    public string? OwnerModule { get; set; }
    public string? ContentHash { get; set; }
    public string? CodeKey { get; set; }
    public int WireId { get; set; }
    /// <summary>
    /// This is the counter passed to SchemaWireIds. It must end up above every field's WireId.
    /// </summary>
    public int NextFieldWireId { get; set; }
    public bool AllowRawFields { get; set; }
    public string? OnPlayerDelete { get; set; }
}

/// <summary>
/// One column of a table or part. Its type is text by default, and a field with PendingDeleteAt set
/// is skipped when FieldNameCaseSuggestion offers a case-only match.
/// </summary>
public class FieldDefinition
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = "text";
    public bool Required { get; set; }
    public bool Unique { get; set; }
    public bool Primary { get; set; }
    public bool Indexed { get; set; }
    public string? Default { get; set; }
    public List<string>? Options { get; set; }
    public string? Ref { get; set; }
    public string? Cardinality { get; set; }
    public bool Ordered { get; set; }
    public string? CodeKey { get; set; }
    /// <summary>
    /// Zero or negative means no wire id has been given yet, and SchemaWireIds then fills it.
    /// </summary>
    public int WireId { get; set; }
    public DateTime? PendingDeleteAt { get; set; }
    public DateTime? RecoverableUntil { get; set; }
}
