/*
 * Request and result shapes for a bulk write to one entity in a project and Env: the request holds
 * ordered rows tagged by kind, and the result holds per-row outcomes.
 */
using VelbeTec.Platform.Domain;

namespace VelbeTec.Platform.Application.StateAuthority;

public sealed record AuthorityBulkWriteRow(
    string? RecordId,
    AuthorityBulkWriteKind Kind,
    IReadOnlyDictionary<string, object?>? Fields);

public sealed record AuthorityBulkWrite(
    string ProjectId,
    string Env,
    string Entity,
    IReadOnlyList<AuthorityBulkWriteRow> Rows,
    string OperationId,
    string? ActingPlayerId = null,
    bool OwnerBypass = false);

public sealed record AuthorityBulkWritten(
    string RecordId,
    bool Created,
    bool Written);

/// <summary>
/// Beyond OperationId, Epoch, Outcome and Rows, every field is optional: the details default to
/// null and OutcomeUnknown defaults to false.
/// </summary>
public sealed record AuthorityBulkWriteResult(
    string OperationId,
    string Epoch,
    AuthorityOutcome Outcome,
    IReadOnlyList<AuthorityBulkWritten> Rows,
    long? Revision = null,
    AuthorityRejection? Rejection = null,
    string? Detail = null,
    IReadOnlyDictionary<string, string[]>? Errors = null,
    string? ProblemCode = null,
    int? FailedAt = null,
    bool OutcomeUnknown = false);
