namespace VelbeTec.Platform.Domain.Catalog;

using VelbeTec.Platform.Domain.Common;

/// <summary>CatalogItem entity - the canonical monetisable item (CO-001 §323-§333, DG-3 / DG-15).</summary>
public class CatalogItem : SoftDeletableEntity, IProjectScoped
{
    public string ProjectId { get; set; } = string.Empty;
    public string Env { get; set; } = "prod";
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Sku { get; set; } = string.Empty;
    /// <summary>
    /// Status is separate from the inherited ArchivedAt, so code that archives an item must keep
    /// the two in step.
    /// </summary>
    public string Status { get; set; } = "draft"; // 'draft' | 'published' | 'archived'
    public string ProductType { get; set; } = "consumable"; // 'consumable' | 'non_consumable' | 'subscription' | 'bundle'

    // Bundle contents (CO-001 §336-§339)
    public ICollection<BundleEntry> BundleContents { get; set; } = new List<BundleEntry>();

    // Cross-platform mappings (CO-001 §342-§348, DG-3)
    public ICollection<CatalogMapping> Mappings { get; set; } = new List<CatalogMapping>();

    // De-normalised
    public string? Emoji { get; set; }
    public string? Accent { get; set; }
    public string? ImageUrl { get; set; }
    /// <summary>
    /// Keys are set by callers; this type does not check them.
    /// </summary>
    public Dictionary<string, LocalizedContent> Localizations { get; set; } = new();
}

/// <summary>Bundle entry in CatalogItem.BundleContents (CO-001 §336-§339).</summary>
public class BundleEntry : Entity
{
    public string CatalogItemId { get; set; } = string.Empty;
    /// <summary>
    /// Quantity defaults to 1; no lower bound is enforced here.
    /// </summary>
    public int Quantity { get; set; } = 1;
    /// <summary>
    /// Null marks an external item; otherwise this points at another CatalogItem in the same table.
    /// </summary>
    public string? ItemId { get; set; }  // Self-referential; null for external items
    /// <summary>
    /// Position sets the order of entries, because the collection type carries no order of its own.
    /// </summary>
    public int Position { get; set; }
    public string? Note { get; set; }
}
