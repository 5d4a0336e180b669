/*
 * Describes a named enum in a project environment as a list of string values. It also carries
 * scope, source, owning module, content hash and code key metadata, with user-space and admin as
 * the defaults.
 */
using VelbeTec.Platform.Domain.Common;

namespace VelbeTec.Platform.Domain.Schemas;

public class SchemaEnum : Entity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public string Scope { get; set; } = "user-space";
    public string Source { get; set; } = "admin";
    public string? OwnerModule { get; set; }
    public string? ContentHash { get; set; }
    public string? CodeKey { get; set; }
    public List<string> Values { get; set; } = new();
}
