using VelbeTec.Platform.Domain.Schemas;

namespace VelbeTec.Platform.Application.Schemas;

/// <summary>
/// A player-facing field type (FR-5): the wire identifier a caller authors, beside its label, description
/// and icon.
/// </summary>
public sealed record FieldTypeDto(string Id, string Label, string Description, string Icon);
