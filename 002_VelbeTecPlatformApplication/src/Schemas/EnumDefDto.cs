namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// Application-layer output DTO for an enum definition. Enums are string-valued — the
/// value IS the text; there are no numeric ordinals and no default value.
/// </summary>
/// <param name="Id">Enum-definition identifier.</param>
/// <param name="Name">Display name.</param>
/// <param name="Description">Optional description.</param>
/// <param name="Values">The string values this enum admits.</param>
/// <param name="CreatedAt">When this enum was created.</param>
/// <param name="UpdatedAt">When this enum was last modified.</param>
/// <param name="Scope">Seals this definition to a scope tier. Default:
/// <c>user-space</c>.</param>
/// <param name="OwnerModule">The module that owns this definition.</param>
/// <param name="Source">The write-path provenance of this definition: <c>admin</c> or
/// <c>module-source</c>. Default: <c>admin</c>.</param>
/// <param name="ContentHash">The canonical content hash of this definition. Default:
/// null.</param>
public sealed record EnumDefDto(
	string Id,
	string Name,
	string? Description,
	IReadOnlyList<string> Values,
	DateTime CreatedAt,
	DateTime UpdatedAt,
	string Scope = "user-space",
	string? OwnerModule = null,
	string Source = "admin",
	string? ContentHash = null);
