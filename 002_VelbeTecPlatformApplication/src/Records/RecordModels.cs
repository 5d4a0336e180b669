using System.ComponentModel;

namespace VelbeTec.Platform.Application.Records;

/// <summary>API-facing summary of an import job.</summary>
public sealed record ImportJobDto(
    string Id,
    string EntityId,
    string Status,
    int? RowsTotal,
    int? RowsImported,
    int? RowsFailed,
    string? UploadId,
    DateTime CreatedAt,
    DateTime? CompletedAt,
    string? Error);

/// <summary>Kicks off a file import.</summary>
public sealed record ImportRecordsRequest(
    string UploadId,
    string? Format,
    bool? DryRun);

/// <summary>Request to create multiple records in one call.</summary>
public sealed record BulkCreateRecordsRequest(
    IReadOnlyDictionary<string, object?>? Defaults,
    IReadOnlyList<IReadOnlyDictionary<string, object?>> Records);

/// <summary>Result of a bulk create.</summary>
public sealed record BulkCreateRecordsResultDto(
    IReadOnlyList<string> Ids,
    int Created);

/// <summary>
/// A keyed write: address a record by a natural key, create it if it is
/// missing, apply the fields otherwise.
/// </summary>
public sealed record UpsertRecordRequest(
    [property: Description("The natural-key field to address by. Must be declared 'unique: true' or 'primary: true'. Omit to use the entity's 'primary: true' field.")]
    string? Field,
    [property: Description("The key value that addresses the row. Matched by text form, exactly.")]
    string Value,
    [property: Description("'seed' writes nothing when the row already exists; 'managed' overwrites the fields the payload names and leaves the rest alone. Required — there is no default, because either default would silently do the wrong thing.")]
    string Mode,
    [property: Description("The record payload, shaped exactly as a create body. Validated as a create, since the write may become one.")]
    IReadOnlyDictionary<string, object?> Record);

/// <summary>Result of an upsert: the record's id and whether this call created it.</summary>
public sealed record UpsertRecordResultDto(
    [property: Description("The record's canonical id. Minted on create and never changed by a later upsert.")]
    string Id,
    [property: Description("True when this call created the row, false when it updated an existing one.")]
    bool Created);
