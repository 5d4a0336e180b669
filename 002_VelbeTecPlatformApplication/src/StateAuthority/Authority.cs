using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using VelbeTec.Platform.Application.Records;

namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>Unique-constrained member of an authority entity.</summary>
public sealed record AuthorityUniqueField(string Name, bool NullIsAValue);

/// <summary>
/// The object one stored row holds, in authority terms: the member set,
/// the owning player and the optional creation and update times.
/// </summary>
public sealed record StoredAuthorityObject(
    IReadOnlyDictionary<string, object> Fields,
    string OwnerPlayerId,
    DateTime? CreatedAt = null,
    DateTime? UpdatedAt = null);

/// <summary>Outcome of a persist() call against the authority store.</summary>
public sealed record AuthorityPersistReport(
    AuthorityPersistOutcome Outcome,
    IReadOnlyList<AuthorityLinkedRow> Unlinked);

/// <summary>
/// One entry for a persist call: the entity, the state to store for it and its revision. Being a
/// record, two items with equal members compare equal.
/// </summary>
public sealed record AuthorityPersistItem(
    AuthorityEntityInfo Entity,
    AuthorityState State,
    long Revision);

/// <summary>
/// A pair of entity id and record id. AuthorityPersistReport reports unlinked rows in this form,
/// and equal pairs compare equal.
/// </summary>
public sealed record AuthorityLinkedRow(string EntityId, string RecordId);

/// <summary>
/// Selection for a server-side bulk operation: search text, filters,
/// owning player and an upper bound on the rows affected.
/// </summary>
public sealed record AuthorityBulkSelection(
    string? Q,
    IReadOnlyList<RecordQueryFilter> Filters,
    string? OwnerPlayerId,
    int Cap);
