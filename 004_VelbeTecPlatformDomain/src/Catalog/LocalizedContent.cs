namespace VelbeTec.Platform.Domain.Catalog;

/// <summary>Per-locale display text of a catalog item or store mapping.</summary>
public class LocalizedContent
{
}
