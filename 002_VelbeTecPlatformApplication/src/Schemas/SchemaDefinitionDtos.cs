/*
 * Immutable records that carry schema definitions: part and entity definitions with their field
 * lists and timestamps, and an enum input whose properties carry Description metadata. Both
 * definition records end with the same optional properties and defaults.
 */
using System.ComponentModel;

namespace VelbeTec.Platform.Application.Schemas;

public sealed record PartDefDto(
    string Id,
    string Name,
    string Description,
    IReadOnlyList<FieldDto> Fields,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    string Scope = "user-space",
    string? OwnerModule = null,
    string Source = "admin",
    string? ContentHash = null,
    int WireId = 0);

/// <summary>
/// Omitted trailing arguments leave the ownership, read, player-delete and player-merge settings
/// and Acl null, AllowRawFields false and WireId zero.
/// </summary>
public sealed record EntityDefDto(
    string Id,
    string Name,
    string Description,
    string DisplayField,
    bool Singleton,
    int RowCount,
    IReadOnlyList<FieldDto> Fields,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    string? OwnedBy = null,
    string? Read = null,
    string? OnPlayerDelete = null,
    string? OnPlayerMerge = null,
    string Scope = "user-space",
    string? OwnerModule = null,
    string Source = "admin",
    string? ContentHash = null,
    bool AllowRawFields = false,
    EntityAclDto? Acl = null,
    int WireId = 0);

public sealed record EnumInputDto
{
    [Description("Enum name (PascalCase by convention).")]
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Defaults to an empty array, so an input without values yields an empty list rather than
    /// null.
    /// </summary>
    [Description("Ordered list of enum values (string constants).")]
    public IReadOnlyList<string> Values { get; init; } = Array.Empty<string>();

    [Description("Optional human-readable description.")]
    public string? Description { get; init; }
}
