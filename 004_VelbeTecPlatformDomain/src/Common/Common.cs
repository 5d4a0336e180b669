namespace VelbeTec.Platform.Domain.Common;

using System.ComponentModel.DataAnnotations.Schema;

/// <summary>Platform-shared base entity for "user-bearing" records.</summary>
public abstract class Entity
{
    /// <summary>
    /// A new GUID in "N" format: 32 hex digits with no hyphens.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    /// <summary>
    /// Both timestamps start as the UTC creation time; UpdatedAt is not refreshed here.
    /// </summary>
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
    public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;
}

/// <summary>Platform-shared base entity for catalog-like items that support archive semantics.</summary>
public abstract partial class SoftDeletableEntity : Entity
{
    /// <summary>
    /// Null means the item is not archived.
    /// </summary>
    public DateTime? ArchivedAt { get; set; }
}

/// <summary>Tenant-scoped entity (DG-11) - anything that lives inside an Organization.</summary>
public interface IOrgScoped
{
    string OrgId { get; set; }
}

/// <summary>Project-scoped entity (most domain objects live here).</summary>
public interface IProjectScoped
{
    string ProjectId { get; set; }
}
