/*
 * Stores one soft-deletable table row for a project as a string-keyed dictionary whose values may
 * be null.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Schemas;

public class EntityRecord : SoftDeletableEntity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string TableId { get; set; } = string.Empty;
    public Dictionary<string, object?> Data { get; set; } = new();
}
