namespace VelbeTec.Platform.Domain.Common;

/// <summary>Entity that is soft-deleted first and purged after
/// <see cref="DeletePurgeAt"/>.</summary>
public abstract partial class SoftDeletableEntity
{
    /// <summary>
    /// Both stay null while the entity is live.
    /// </summary>
    public DateTime? DeletedAt { get; set; }
    public DateTime? DeletePurgeAt { get; set; }
}
