namespace VelbeTec.Platform.Domain.Catalog;

/// <summary>Per-locale display text of a catalog item or store mapping.</summary>
public class LocalizedContent
{
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
}
