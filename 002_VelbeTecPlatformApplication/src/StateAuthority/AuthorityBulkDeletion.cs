namespace VelbeTec.Platform.Application.StateAuthority;

using VelbeTec.Platform.Application.Abstractions;

/// <summary>One row the cut took. <paramref name="RecordId"/> and <paramref name="Fields"/> are the
/// row's identity and content; the owner and the timestamps travel with it.</summary>
public sealed record AuthorityBulkRow(
    string RecordId,
    IReadOnlyDictionary<string, object?> Fields,
    string OwnerPlayerId,
    DateTime? CreatedAt = null,
    DateTime? UpdatedAt = null);

/// <summary>
/// One committed bulk delete, as the authority removed it.
///
/// <paramref name="CutoffRevision"/> is the authority revision assigned to the cut, and
/// <paramref name="Revision"/> the revision it left the collection at.
///
/// <paramref name="PublishContext"/> is the authority's publish identity for the cut, if any.
/// </summary>
public sealed record AuthorityBulkDeletion(
    string OperationId,
    IReadOnlyList<AuthorityBulkRow> Rows,
    IReadOnlyList<DeleteWhereClause> Announced,
    long CutoffRevision,
    long Revision,
    object? PublishContext = null);
