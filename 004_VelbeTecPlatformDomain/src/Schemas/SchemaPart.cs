/*
 * Describes a reusable named group of field definitions in a project environment. It carries its
 * own wire id and the counter that SchemaWireIds reads and advances when it hands out field wire
 * ids.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Schemas;

public class SchemaPart : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public List<FieldDefinition> Fields { get; set; } = new();
    public string Scope { get; set; } = "user-space";
    public string Source { get; set; } = "admin";
    public string? OwnerModule { get; set; }
    public string? ContentHash { get; set; }
    public string? CodeKey { get; set; }
    /// <summary>
    /// WireId is this part's own id. NextFieldWireId is the next candidate for one of its fields
    /// and should stay above every field's id, or NeedsBackfill reports true.
    /// </summary>
    public int WireId { get; set; }
    public int NextFieldWireId { get; set; }
}
