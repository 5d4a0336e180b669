namespace VelbeTec.Platform.Application.StateAuthority;

using VelbeTec.Platform.Application.Abstractions;

/// <summary>
/// Everything <see cref="IStateAuthority.BulkDeleteAsync"/> operates on, in one value. Project and
/// environment aim the operation, <paramref name="Entity"/> names the collection, and
/// <paramref name="OperationId"/> is the caller's identity for the whole delete.
///
/// <paramref name="Announced"/> is the deleter's announced <c>where</c>, echoed back.
///
/// <paramref name="Selection"/> is what identifies the rows.
/// <paramref name="MayUnlinkReferences"/> says whether records other entities point at may be
/// unlinked.
///
/// <paramref name="Deleted"/> is an optional completion hook, called with the number of rows
/// removed.
/// </summary>
public sealed record AuthorityBulkDelete(
    string ProjectId,
    string Env,
    string Entity,
    AuthorityBulkSelection Selection,
    IReadOnlyList<DeleteWhereClause> Announced,
    bool MayUnlinkReferences,
    string OperationId,
    Func<int, Task>? Deleted = null);
