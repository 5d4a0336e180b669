/*
 * Immutable positional record holding entity, field and record identifiers plus preview text.
 */
namespace VelbeTec.Platform.Application.Records;

public sealed record RecordReferenceDto(
    string EntityId,
    string EntityName,
    string FieldName,
    string RecordId,
    string RecordPreview);
