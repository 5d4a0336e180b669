namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// Every list defaults to empty, so a bundle may leave out enums, parts or entities without any of
/// them being null.
/// </summary>
public sealed record SchemaInputDto
{
    public IReadOnlyList<EnumInputDto> Enums { get; init; } = Array.Empty<EnumInputDto>();

    public IReadOnlyList<PartInputDto> Parts { get; init; } = Array.Empty<PartInputDto>();

    public IReadOnlyList<EntityInputDto> Entities { get; init; } = Array.Empty<EntityInputDto>();
}

public sealed record CodeEnumInputDto
{
    /// <summary>
    /// The stable key this enum carries in code. Lets the platform recognise a rename
    /// across pushes (ADR-037 §17: matching by name would treat a renamed code-managed
    /// enum as a brand-new one and leave its server-side rows behind).
    /// </summary>
    [System.ComponentModel.Description("Stable key this enum carries in code — used to match a rename across pushes instead of matching by name.")]
    public string CodeKey { get; init; } = string.Empty;

    /// <summary>
    /// Starts as a new instance, so a missing property gives a default-built enum rather than null.
    /// </summary>
    [System.ComponentModel.Description("The enum's shape, exactly as create_enum/update_enum accept it.")]
    public EnumInputDto Enum { get; init; } = new();
}
