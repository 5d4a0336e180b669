namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>
/// The outcome of one <see cref="IStateAuthority.BulkDeleteAsync"/> pass.
///
/// It carries the operation, the epoch, the outcome, and the ids of the rows removed, together with
/// the cut's revision and the revision the collection was left at where they are known.
///
/// <paramref name="Rejection"/> and <paramref name="Detail"/> explain a refusal or a failure, and
/// <paramref name="OutcomeUnknown"/> is whether a failed pass may already have committed.
/// </summary>
public sealed record AuthorityBulkResult(
    string? OperationId,
    string Epoch,
    AuthorityOutcome Outcome,
    IReadOnlyList<string> DeletedIds,
    long? CutoffRevision = null,
    long? Revision = null,
    AuthorityRejection? Rejection = null,
    string? Detail = null,
    bool OutcomeUnknown = false);
