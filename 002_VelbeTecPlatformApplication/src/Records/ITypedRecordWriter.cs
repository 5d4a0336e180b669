using VelbeTec.Platform.Domain.Schemas;

namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// Typed-State create-write authority (PRC-037 §2.5, §3, §4). State-table rows live in
/// generated per-definition typed columns via the StateFunction value-bound write bodies
/// (one definition-bound statement per sync operation,
/// <see cref="TableDefinition.RevisionDisposition"/> exact match); the generic
/// <c>records</c> table plays no part. Infrastructure implements it with the exact-bound
/// creates / UPSERTs (PRC-026 §4, PRC-002 §4.16); the application orchestrates the v17 / v18
/// / v19 sequences and owns the state-machine / result interpretation.
///
/// Every create matches the resolved revision disposition EXACTLY (never an ordered first
/// match): Append inserts a stamp-0 successor, Replace a stamp-0 HEAD, RetainHead the
/// existing stamp-0 HEAD (else a persisted stamp-0), Single any stamp-0 (stamp 1 for an
/// unrevisioned definition), Derived inserts a helper / singleton row. ON-CONFLICT /
/// guarded update-delete over the row absence makes the stale-match race safe; the winning
/// row's committed <c>created_at</c> / <c>created_utc</c> stays the persisted identity for
/// post-write rereads.
///
/// The definition-explicit partial shapes (per-part set/add/unlink, relation create/replace)
/// are declared directly on this contract.
/// </summary>
public interface ITypedRecordWriter
{
    /// <summary>Inserts one definition-bound stamp-0 full-state row. Returns false on a
    /// unique-key conflict.</summary>
    Task<bool> InsertAsync(
        TableDefinition entity,
        string env,
        string syntheticId,
        IReadOnlyDictionary<string, object> body,
        DateTime createdAt,
        DateTime updatedAt,
        CancellationToken ct,
        string? ownerPlayerId = null);

    /// <summary>Updates the live non-deleted state row at tail revision 0 to the merged
    /// shape derived from <paramref name="currentData"/> + <paramref name="patch"/> (a
    /// strict typed deserialize of the current columns, merged with the patch under the
    /// definition's PRC-017 merge strategy). Returns false on a stale match.</summary>
    Task<bool> UpdateAsync(
        TableDefinition entity,
        string env,
        string syntheticId,
        IReadOnlyDictionary<string, object> currentData,
        IReadOnlyDictionary<string, object> patch,
        DateTime updatedAt,
        CancellationToken ct);

    /// <summary>Key-based typed UPSERT against the definition-bound stamp-0 creation row
    /// (PRC-002 §4.16, PRC-017 §9.1). <paramref name="ownerScope"/> must be the sync
    /// provision's correlation scope — never synthesized from the stored owner column.</summary>
    Task<TypedUpsertResult> UpsertByKeyAsync(
        TableDefinition entity,
        string env,
        string syntheticId,
        FieldDefinition keyField,
        object keyValue,
        IReadOnlyDictionary<string, object> body,
        IReadOnlySet<string> payloadNames,
        DateTime now,
        bool seed,
        CancellationToken ct,
        string? ownerPlayerId = null,
        string? ownerScope = null);

    /// <summary>Balance load: in one bounded transaction, finds and UPDATEs the definition's
    /// self-child <c>inventory</c> row at the would-be tail ordinal (maintaining <c>ord</c>
    /// per CLD-001 §4.3) or INSERTs it (exact tail override). Returns false on a build
    /// mismatch / concurrent row, identically to other strategies.</summary>
    Task<bool> ReplaceInlineStateAsync(
        TableDefinition entity,
        string env,
        string syntheticId,
        IReadOnlyDictionary<string, object> fields,
        string ownerPlayerId,
        DateTime now,
        CancellationToken ct,
        DateTime? createdAt = null);

    /// <summary>Delete: hard-deletes the live non-deleted state row at tail revision 0 after
    /// its strict guard match (v19); true when exactly one row was deleted.</summary>
    Task<bool> DeleteAsync(
        TableDefinition entity,
        string env,
        string syntheticId,
        IReadOnlyDictionary<string, object> currentData,
        CancellationToken ct);

    /// <summary>Hard-deletes the rows with the given record ids from the definition's own
    /// table (PRC-015, non-generic), bounded by <paramref name="notUpdatedAfter"/>. Returns
    /// the bulk-delete outcome.</summary>
    Task<BulkDeleteOutcome> DeleteManyAsync(TableDefinition entity, string env, IReadOnlyCollection<string> syntheticIds, DateTime notUpdatedAfter, CancellationToken ct);

    /// <summary>
    /// Unlike the other members this one is synchronous and takes no cancellation token. Its result
    /// is a read-only list.
    /// </summary>
    IReadOnlyList<UnlinkedReferences> DrainUnlinked();

    /// <summary>v18: one guarded atomic statement incrementing every integer delta column of
    /// an existing live non-deleted state row at tail revision 0.</summary>
    Task<TypedIncrementOutcome> IncrementAsync(
        TableDefinition entity,
        string env,
        string syntheticId,
        IReadOnlyDictionary<string, long> deltas,
        DateTime updatedAt,
        CancellationToken ct);

    // ------------------------------------------------------------------
    // Definition-explicit partial operations (PRC-037 §2.5).
    // ------------------------------------------------------------------

    /// <summary>Inserts one relation-part row (PRC-036): creates or reuses the child's
    /// tail-0 inline pending state row (PKC-057, proof-bound) then one part row carrying a
    /// single typed child link. Returns false on a unique-key conflict or a disqualified
    /// child row.</summary>
    Task<bool> InsertPartAsync(
        TableDefinition entity,
        string env,
        FieldDefinition inclusionField,
        string parentSyntheticId,
        IReadOnlyDictionary<string, object> parentData,
        IReadOnlyDictionary<string, object> partBody,
        int position,
        DateTime now,
        CancellationToken ct);

    /// <summary>Replaces every part of one inclusion with the supplied parts in IN-2
    /// (scoping node /<c>@depthModifier</c>, parent proof) — the same wholesale/proof family
    /// the build wrapper replace uses; <paramref name="parts"/> empty deletes the
    /// inclusion's parts.</summary>
    Task<bool> ReplacePartsAsync(
        TableDefinition entity,
        string env,
        FieldDefinition inclusionField,
        string parentSyntheticId,
        IReadOnlyDictionary<string, object> parentData,
        IReadOnlyList<IReadOnlyDictionary<string, object>> parts,
        DateTime now,
        CancellationToken ct);

    /// <summary>Updates one existing part's own payload columns (PRC-036); identity,
    /// position and owner unchanged. False when no live part carries the id.</summary>
    Task<bool> UpdatePartAsync(
        TableDefinition entity,
        string env,
        string parentSyntheticId,
        FieldDefinition inclusionField,
        string partId,
        IReadOnlyDictionary<string, object> patch,
        DateTime now,
        CancellationToken ct);

    /// <summary>Deletes one part row after its own scoping-node proof (v21, PRC-036). False when
    /// no live part carries the id in the proof's scope — never a generic typed delete.</summary>
    Task<bool> DeletePartAsync(
        TableDefinition entity,
        string env,
        string parentSyntheticId,
        FieldDefinition inclusionField,
        string partId,
        DateTime now,
        CancellationToken ct);

    /// <summary>Replaces one part's relation links (PRC-037 §3.3): validates the part is the
    /// parent's live part in <paramref name="inclusionField"/>'s scope
    /// (<paramref name="entity"/>'s revision), atomically deletes its prior links then
    /// inserts <paramref name="childIds"/> (empty clears). False when the part is missing or
    /// outside the parent's scope — never a generic typed write.</summary>
    Task<bool> SetPartLinksAsync(
        TableDefinition entity,
        string env,
        string parentSyntheticId,
        FieldDefinition inclusionField,
        string partId,
        FieldDefinition relationField,
        IReadOnlyList<string> childIds,
        CancellationToken ct);

    /// <summary>Explicit relation ADD (PRC-036, v20): appends the rendered one-NF rows to
    /// every live stamp-0 parent row of the revision-aware live family whose inclusion
    /// columns match <paramref name="parentData"/> (the compiled create-NF write contract:
    /// single-part families fully; multipart only with no prior parts — the replace-today
    /// multipart ADD maps to <see cref="InsertPartAsync"/>). True when exactly one parent
    /// matched; false on zero/many/unsupported shapes.</summary>
    Task<bool> AddLinksAsync(
        TableDefinition parent,
        string env,
        FieldDefinition relationField,
        string parentSyntheticId,
        IReadOnlyDictionary<string, object> parentData,
        IReadOnlyList<string> childIds,
        DateTime now,
        CancellationToken ct);

    /// <summary>Relation REPLACE (PRC-036, v20): deletes the parent's prior links in the
    /// relation inclusion then inserts <paramref name="childIds"/> one-NF in one bounded
    /// transaction (empty clears). False when the parent is missing or the relation declares
    /// <c>@allowPartInclusion</c> (multipart replace is IN-2; today unreachable).</summary>
    Task<bool> ReplaceLinksAsync(
        TableDefinition parent,
        string env,
        FieldDefinition relationField,
        string parentSyntheticId,
        IReadOnlyDictionary<string, object> parentData,
        IReadOnlyList<string> childIds,
        DateTime now,
        CancellationToken ct);

    /// <summary>Bounded cleanup of one owner's rows in the definition's table.</summary>
    Task<int?> DeleteOwnedByAsync(TableDefinition entity, string env, string ownerPlayerId, CancellationToken ct);

    /// <summary>Bounded reassignment of one owner's rows to another owner (v9, v23; ZN-54): one guarded
    /// UPDATE setting every non-deleted <c>owner_player_id</c> match to
    /// <paramref name="toOwnerPlayerId"/>, <c>updated_at</c>/<c>updated_utc</c> = now and, on owner-
    /// scoped definitions, <c>owner_scope</c> = the destination member's canonical scope (the
    /// destination member's PRC-049 scope, or serverOwned player's empty scope). Returns the number
    /// of rows changed, or null when reassignment is unavailable / the bounded command failed.</summary>
    Task<int?> ReassignOwnerAsync(
        TableDefinition entity,
        string env,
        string fromOwnerPlayerId,
        string toOwnerPlayerId,
        CancellationToken ct);

    /// <summary>
    /// Default interface body: an implementing class may supply its own, and a call through this
    /// interface then reaches that override instead. Each row goes through ReplaceInlineStateAsync,
    /// whose own bounded transaction covers only that one row. Rows written before a failure
    /// therefore stay written; nothing here undoes them. The result is null when every row
    /// succeeded, otherwise the zero-based index of the first failing row. Callers must test
    /// HasValue, since 0 is a real failure result meaning the very first row failed. Example: with
    /// five rows where the third returns false, the result is 2. Rows 0 and 1 are committed, and
    /// rows 3 and 4 are never attempted.
    /// </summary>
    async Task<int?> ReplaceInlineStatesAsync(
        TableDefinition entity,
        string env,
        IReadOnlyList<InlineStateWrite> rows,
        CancellationToken ct)
    {
        // Rows are awaited one at a time in list order, never concurrently. That keeps the
        // returned index meaningful and stops the batch at the first failure. A cancellation or
        // exception from any call is not caught here, so it propagates. Rows already written stay
        // written and no index is returned.
        for (var i = 0; i < rows.Count; i++)
        {
            // A false result from ReplaceInlineStateAsync covers a build mismatch or a concurrent
            // row. The stop returns i, which is both the failing row's index and the count of rows
            // already rewritten ahead of it. CreatedAt is passed through as given, so a null value
            // reaches the single-row call as its default.
            if (!await ReplaceInlineStateAsync(
                    entity, env, rows[i].SyntheticId, rows[i].Fields,
                    rows[i].OwnerPlayerId, rows[i].Now, ct, rows[i].CreatedAt))
                return i;
        }

        // Reached only when no call returned false. That includes an empty list, where no row is
        // touched and the result is still null, the same value as a fully successful batch.
        return null;
    }
}

/// <summary>Outcome of a typed keyed UPSERT: the committed row's outcome and its actual
/// canonical lowercase UUIDv7 record id (the existing one on a conflict, the supplied one
/// on an insert).</summary>
public sealed record TypedUpsertResult(TypedUpsertOutcome Outcome, string RecordId);

/// <summary>A maintained inline-state balance write (PRC-051): the deepest revision-0
/// balance row's merged payload, owner and creation timestamp, rewritten in one bounded
/// transaction (PRC-002 §4.16).</summary>
public sealed record InlineStateWrite(
    string SyntheticId,
    IReadOnlyDictionary<string, object> Fields,
    string OwnerPlayerId,
    DateTime Now,
    DateTime? CreatedAt);
