using System.ComponentModel;

namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// One row of a bulk upsert batch: the row's own natural-key reference and its payload,
/// <em>unshaped</em> - the defaults are applied per row before
/// validation, so a row with a missing required field is refused with its
/// <c>rowIndex</c> instead of sinking the whole batch.
/// </summary>
public sealed record BulkUpsertRow(
    [property: Description("The natural-key field for this row. Omit to use the entity's "
        + "'primary: true' field.")]
    string? Field,
    [property: Description("The key value that addresses this row.")]
    string Value,
    [property: Description("This row's payload, shaped as a create body.")]
    IReadOnlyDictionary<string, object?> Record);

/// <summary>
/// The body of <c>POST /v1/t/{table}/records:upsert</c> - the batch form of
/// the single-row upsert.
///  Every row names its own <c>field</c>+<c>value</c>, so unlike
/// <c>:by/{field}/{value}/upsert</c> (where the reference is a single path
/// segment) one call can upsert by a different field on each row, and still
/// reports <c>created</c> precisely for each one.
/// </summary>
public sealed record BulkUpsertRecordsRequest(
    [property: Description("'seed' or 'managed', applied to every row in the batch. Required.")]
    string Mode,
    [property: Description("Fields merged under every row before validation. A key present "
        + "in a row overrides the default. Omit for no defaults.")]
    IReadOnlyDictionary<string, object?>? Defaults,
    [property: Description("The rows to upsert (1-200), each addressed by its own natural key. "
        + "Order is preserved in the response.")]
    IReadOnlyList<BulkUpsertRow> Records);

/// <summary>The outcome of a bulk upsert: one entry per input row, in input order.</summary>
public sealed record BulkUpsertRecordsResultDto(
    [property: Description("One entry per input row, in input order.")]
    IReadOnlyList<UpsertRecordResultDto> Rows,
    [property: Description("How many rows this call created.")]
    int Created,
    [property: Description("How many rows this call updated.")]
    int Updated);
