namespace VelbeTec.Platform.Application.Catalog;

/// <summary>Per-locale display text of an item or a store mapping.</summary>
public sealed record LocalizedContentDto;

/// <summary>Store flags of a mapping; the nullable ones are null where the store has no such flag.</summary>
public sealed record MappingFlagsDto;

/// <summary>An item's mapping to one platform store, with its sync state.</summary>
public sealed record MappingDto;

/// <summary>Write shape of one platform mapping in an item create or patch; null means "not supplied".</summary>
public sealed record MappingInputDto;
