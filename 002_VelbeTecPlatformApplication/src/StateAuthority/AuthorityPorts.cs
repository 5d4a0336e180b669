using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.StateAuthority;

/// <summary>
/// One row a bulk write produced, for change publication. <paramref name="State"/> is the
/// resulting state; <paramref name="Previous"/> the prior row's payload (<c>null</c> when the
/// row was created). Carried per row so the change log can attribute each one.
/// </summary>
public sealed record AuthorityBulkWrittenRow(AuthorityState State, IReadOnlyDictionary<string, object?> Previous);

/// <summary>
/// A bulk write failed inside the database with something other than a deadlock — the server
/// aborted the transaction rather than us choosing to cancel it. Carries the size of the attempt;
/// it is an unexpected failure the caller logs and reports as server-internal, not a budget the
/// caller chose.
/// </summary>
public sealed class AuthorityBulkWriteAbortedException(int rows, Exception inner) : Exception(
    "The database aborted the bulk write transaction; nothing was written.", inner)
{
    /// <summary>The number of rows in the attempt.</summary>
    public int Rows { get; } = rows;
}

/// <summary>
/// A filtered delete matched more rows than the caller will let one operation take. Raised before
/// anything is removed (the limit applies to the candidates, ahead of the overlay), so the whole
/// batch is declined rather than partially applied. It is caller-supplied work past a ceiling the
/// caller chose — not an unexpected failure — so it maps to a validation problem, not a server
/// error.
/// </summary>
public sealed class AuthorityBulkScopeExceededException(int matched, int cap) : Exception(
    $"The selection matched {matched} rows; one bulk delete takes at most {cap}.")
{
    /// <summary>How many rows the selection matched.</summary>
    public int Matched { get; } = matched;

    /// <summary>The largest size this delete will take.</summary>
    public int Cap { get; } = cap;
}

/// <summary>
/// A bulk delete failed inside the database with something other than a deadlock — the server
/// aborted the transaction rather than us choosing to cancel it. Carries the size of the attempt;
/// it is an unexpected failure the caller logs and reports as server-internal, not a budget the
/// caller chose.
/// </summary>
public sealed class AuthorityBulkAbortedException(int rows, Exception inner) : Exception(
    "The database aborted the bulk delete transaction; nothing was deleted.", inner)
{
    /// <summary>The number of target rows in the attempt.</summary>
    public int Rows { get; } = rows;
}

/// <summary>
/// Moves one project-scoped system record between persistent storage and the authority. A record
/// is always reached through both its project and their environment: one project's row can never
/// load, revise, or remove another project's copy, and an environment's row can never come from
/// another environment's database. Years of mutable players, sessions, announcements, and
/// transactions must not be resident for the life of the process, so nothing here is invoked at
/// startup — every call is a targeted lookup.
///
/// <para><b>What "the key" means</b> is the port's to decide: the identity a freshly built
/// <see cref="AuthorityState"/> carries, and what a declared mutation's <c>resolveKey</c> is
/// checked against when the record is created. The platform carries it opaquely; process-wide
/// singletons (app config, business info) need no key at all, since the domain is their identity.
/// Keyed entities typically use their own unique id, and a port may key on a unique <em>field</em>
/// instead — a bundle slug or a guest beacon code — that is separate from whatever the persisted
/// id column also is.
/// </para>
///
/// <para><b>A fresh unique value is claimed atomically with the create</b> (transaction.md's
/// transactional exclusivity), so nothing here may assume a read-modify-write cycle exists to
/// race against. Within the same unit of work the port stamps
/// each incoming declared unique field's <see cref="AuthorityState.Fields"/> value onto its
/// database-private column, and inserts the <c>system.unique</c> reservation the
/// <see cref="AuthorityState.Unique"/> key set now declares alongside the row — a duplicate loses on
/// the caller's retry.
/// </para>
/// </summary>
public interface IAuthorityRecordPort
{
    /// <summary>
    /// Resolves an entity by the name tenant.contract.md uses (domain.md's own name when unrenamed)
    /// in one project's environment, or <c>null</c> when neither the project nor the environment
    /// exists. The environment is resolved from that same <c>projects</c> row, and every later read
    /// and write is keyed by both — so a name cannot reach a record another project or environment
    /// stored.
    /// </summary>
    Task<AuthorityEntityInfo?> ResolveEntityAsync(string projectId, string env, string entity, CancellationToken ct);

    /// <summary>
    /// The id of the row a singleton entity occupies *in the requesting environment* — that
    /// environment's, never any other's — or <c>null</c> when that environment has none. Id-keyed
    /// singletons resolve to their id column's value; field-keyed ones (a singleton a platform
    /// service indexes by business id) locate their row through the declared singleton field,
    /// since d002 rule 5's write guidance — write the singleton before any rule certifying it, in
    /// the same atomic transaction — makes that row's existence the rule's oldest committed state
    /// rather than something that can arrive racily later. Only physically <i>absent</i>
    /// singletons let the caller author one; an existing row never drifts through this method. An
    /// id that only exists for runtime authoring leaks no unconfigured environment.
    /// </summary>
    Task<string?> ResolveSingletonIdAsync(AuthorityEntityInfo entity, CancellationToken ct);

    /// <summary>
    /// Loads one object's database fields and delegated links, or <c>null</c> when it does not
    /// exist — the snapshot the mutation pipeline checks and builds from without ever holding the
    /// whole table.
    /// </summary>
    Task<StoredAuthorityObject?> LoadAsync(AuthorityEntityInfo entity, string recordId, CancellationToken ct);

    /// <summary>
    /// A cheap, data-less fingerprint of the record's current revision, for an idempotent retry's
    /// `revision_conflict` recheck — so resending a known mutation never forces the whole stored
    /// row back. The default reports none; a database-backed port overrides this to
    /// read only revision, owner, and delete state. <c>null</c> when the record is absent.
    /// </summary>
    Task<AuthorityRevisionMark?> LoadRevisionAsync(AuthorityEntityInfo entity, string recordId, CancellationToken ct)
        => Task.FromResult<AuthorityRevisionMark?>(null);

    /// <summary>
    /// Loads several records' fields and delegated links in one round trip, keyed by record id;
    /// ids with no live row are simply absent from the result. A get by a declared (unique)
    /// field resolves its rows first and then fetches them through this method, rather than
    /// issuing one singleton load per matched row ("one indexed query, not N get_singleton
    /// round trips", transaction.md § Concurrency and queues).
    /// </summary>
    async Task<IReadOnlyDictionary<string, StoredAuthorityObject>> LoadManyAsync(
        AuthorityEntityInfo entity, IReadOnlyCollection<string> recordIds, CancellationToken ct)
    {
        // Keyed with the ordinal comparer, so record ids match exactly; ids that differ only by
        // case are separate keys.
        var stored = new Dictionary<string, StoredAuthorityObject>(StringComparer.Ordinal);
        // This default issues one awaited LoadAsync per id, one after another, so N ids cost N
        // round trips and calls never overlap. An empty collection returns an empty dictionary
        // without calling the port. A duplicate id is loaded again and lands on the same key.
        foreach (var recordId in recordIds)
        {
            // LoadAsync dispatches to the implementing port's own override, so this loop returns
            // whatever that port's single-record load returns.
            var record = await LoadAsync(entity, recordId, ct);
            // An absent record (null) is left out rather than stored as null. A missing key means
            // "no live row", so callers look ids up with TryGetValue or ContainsKey instead of
            // expecting every requested id.
            if (record is not null) stored[recordId] = record;
        }
        // Entries are keyed by id, not positioned, so the input collection's order carries no
        // meaning in the result.
        return stored;
    }

    /// <summary>
    /// The canonical text a unique field's value is reserved under, computed the way both sides of
    /// a check must agree: a value present inside a container — an array counts — reserves under
    /// the container shape together with its element <i>values</i>, and is never equal to the bare
    /// scalar of its one element; every other value is its plain scalar shape. A machine-generated
    /// container such as a platform service's status-index array (business.md Phase 2's rule 7)
    /// is an ordinary declared unique value and must be releasable by clearing it like any other:
    /// reserving it under a shape no transition's <em>previous</em> payload can ever equal would
    /// strand, for example, every verification request that was ever pending once the queue
    /// drained. The default uses plain scalar text (correct for any port); a port whose
    /// authoritative state lives in a database column overrides this so every replica reserves the
    /// same key.
    /// </summary>
    string? UniqueKey(AuthorityEntityInfo entity, string field, object? value)
        => value?.ToString();

    /// <summary>
    /// The declared unique field's records: every live one, of any kind, whose payload carries
    /// <paramref name="value"/>'s same canonical key — the stable-key distinction a port should
    /// apply not at all (any kind), and explicitly not per-kind. The mutation pipeline uses this
    /// to extend each declared unique value into the resulting state's <see cref="AuthorityState.Unique"/>
    /// set, completing a future key move's clearance set (a later move can find this row's
    /// reservation — and then clear it — from the resulting state alone). The default reports no
    /// holders; a database-backed port should override this with the same
    /// relational predicate its own read model indexes plus a database-enforced uniqueness
    /// guarantee.
    /// </summary>
    Task<IReadOnlyList<string>> UniqueHoldersAsync(
        AuthorityEntityInfo entity, string field, object value, CancellationToken ct)
        => Task.FromResult<IReadOnlyList<string>>([]);

    /// <summary>
    /// The declared unique field's holders for several candidate values at once — one holder list
    /// per value, in input order. A whitelist create's advertisement pass resolves every supplied
    /// link's target through this in a single port call instead of one full-table pass per
    /// candidate. The default simply answers per value; a port whose state fits in one host's
    /// memory (or that makes the holder index the primary lookup path) should override this with
    /// a single pass that answers every candidate together.
    /// </summary>
    async Task<IReadOnlyList<IReadOnlyList<string>>> UniqueHoldersManyAsync(
        AuthorityEntityInfo entity, string field, IReadOnlyList<object> values, CancellationToken ct)
    {
        // The output holds exactly one holder list per input value, at the same index. Callers
        // pair values and answers by position, so nothing may be skipped or reordered. An empty
        // input gives an empty list.
        var holders = new List<IReadOnlyList<string>>(values.Count);
        // Values are answered one at a time. A value that appears twice gets its own entry each
        // time. While UniqueHoldersAsync keeps its default, every entry is an empty list.
        foreach (var value in values) holders.Add(await UniqueHoldersAsync(entity, field, value, ct));
        return holders;
    }

    /// <summary>
    /// Reads the requesting environment's own state first: <c>NotFound</c> when that environment
    /// does not exist (so the definitional singleton rule blocks), <c>Paused</c>/<c>Read only</c>
    /// when it is neither mutable nor deleted, <c>Open</c> when it is the singleton or the
    /// principal's archived environment. Needed only for the delete and restore paths, where an
    /// archived environment must still be reachable by its own eventual owner; a create or update
    /// is rejected by the facade itself the moment its project or environment is not open (or its
    /// entity is indexed/unindexed, per entity_states.md's per-project scope) without ever reaching
    /// a port method. The default reports <c>Open</c>.
    /// </summary>
    Task<AuthorityEnvState> ResolveEnvAsync(string projectId, string env, CancellationToken ct)
        => Task.FromResult(AuthorityEnvState.Open);

    /// <summary>
    /// Validates a mutation's resulting payload against the port's own rules before it is
    /// persisted. <paramref name="changed"/> holds the fields the mutation touched and
    /// <paramref name="creating"/> is <c>true</c> when the record is being created.
    /// </summary>
    Task<IReadOnlyDictionary<string, object?>> ValidateAsync(
        AuthorityEntityInfo entity,
        IReadOnlyDictionary<string, object?> resulting,
        IReadOnlyDictionary<string, object?> changed,
        bool creating,
        CancellationToken ct);

    /// <summary>
    /// Writes the decided outcome transactionally, fenced by this process's <i>current</i>
    /// ownership proof for this domain — a bare <c>@owner</c> check would also accept that same
    /// process name proving a superseded incarnation (fencing_and_liveness.md's reuse hole, a
    /// yield timeout shorter than the ownership lease being the true preconditioned claim) — whose
    /// database-minted fresh value is in hand. Whether a row is known unique is the port's to
    /// determine: when it is, it commits it under that value with its own transaction (the
    /// database primary key is the arbiter — never a heap scan); when it is not it behaves exactly
    /// as before, and a duplicate loses on the caller's retry rather than erroring. Returns whether
    /// the owning epoch's head advanced; <c>false</c> only when handed none (a record port that
    /// declares <c>system.revision</c> <c>none</c>, replays under result memory, or holds a phaseB
    /// claim's proof again). Throws <see cref="AuthorityBaseUnavailableException"/> for any
    /// store-unavailable failure — the owner must re-establish, not erase the outcome as a clean
    /// retry answer (the same obligation the head CAS already carries).
    /// </summary>
    Task<AuthorityPersistOutcome> PersistAsync(
        AuthorityGrant grant,
        AuthorityEntityInfo entity,
        AuthorityState state,
        long revision,
        CancellationToken ct);

    /// <summary>
    /// Forgets every cached entity resolution so the next one re-reads <c>projects</c>,
    /// entity_states.md's schema document. When both <paramref name="projectId"/> and
    /// <paramref name="env"/> are given, drops only that project's entity list — used by a
    /// recreate, which reuses a project's primary key with a brand-new environment allocation.
    /// Neither given drops every project's — a genuine whole-host persistence clean wipe
    /// (cleargame.sh.md).
    /// </summary>
    void ForgetSchema(string? projectId = null, string? env = null) { }

    /// <summary>
    /// Persists one update and reports each row it touched — the target plus lifecycle bookkeeping
    /// captured in the same transaction — rather than only advancing the head. Every port that
    /// supports a link-discovery update path overrides this; the default reports no rows, which is
    /// correct only for a port with no persistent side table.
    /// </summary>
    async Task<AuthorityPersistReport> PersistReportingAsync(
        AuthorityGrant grant,
        AuthorityEntityInfo entity,
        AuthorityState state,
        long revision,
        CancellationToken ct)
        => new(await PersistAsync(grant, entity, state, revision, ct), []);

    /// <summary>
    /// Persists several related writes as one fencing generation, in the order given — the
    /// mini-graph shape transaction.md's <c>EntityTransactionExecutor.CommitGraphAsync</c> already
    /// uses in-process, proven here across both the target and enabled supplier entities under one
    /// envelope. Each item still routes through <see cref="PersistReportingAsync"/>, so a port's
    /// own per-item commit logic (unique-index claim, link side-table bookkeeping) is unchanged;
    /// only the fence/head-advance is shared across the group. A port whose backing store has no
    /// multi-item atomic write (see <see cref="AuthorityPersistItem"/>) replays the in-process
    /// default, which applies the items sequentially. A
    /// future port whose store genuinely spans hosts can override this with its own
    /// per-store-correct atomicity strategy and retry/reconciliation policy; the
    /// platform-persistence-author skill's multi-store transaction reference documents the
    /// example that later adopter should follow.
    /// </summary>
    async Task<IReadOnlyList<AuthorityPersistReport>> PersistManyAsync(
        AuthorityGrant grant,
        IReadOnlyList<AuthorityPersistItem> items,
        CancellationToken ct)
    {
        // One report per item, index-aligned with items, so report i belongs to items[i].
        var reports = new List<AuthorityPersistReport>(items.Count);
        // Items are persisted strictly in the given order, each awaited before the next, all under
        // the same grant but each with its own entity, state and revision. An exception from any
        // item propagates at once: later items are never attempted, and this loop does nothing to
        // undo the ones before it. An empty list persists nothing.
        foreach (var item in items)
            reports.Add(await PersistReportingAsync(grant, item.Entity, item.State, item.Revision, ct));
        // Returned only after every item completed, so a partial list is never handed back.
        return reports;
    }

    /// <summary>
    /// Answers <c>list_changes</c> (authority_contract.md, change_publication.md's native scope):
    /// the bounded window of change-log rows strictly after the presented cursor, in the order
    /// given. Defaults to none, since a port with no side table has no change log to read; a port
    /// overrides this exactly when it overrides <see cref="PersistReportingAsync"/>.
    /// </summary>
    Task<IReadOnlyList<AuthorityChangeMark>> ListChangesAsync(
        AuthorityEntityInfo entity,
        string epoch,
        long afterRevision,
        string? afterRecordId,
        int limit,
        CancellationToken ct)
        => Task.FromResult<IReadOnlyList<AuthorityChangeMark>>([]);

    /// <summary>
    /// Reads several records' head revisions at once — the same data-less fingerprint
    /// <see cref="LoadRevisionAsync"/> answers per id, batched. The default loops over
    /// <see cref="LoadRevisionAsync"/>; a port overrides it to resolve every id in one round
    /// trip, since derived-cache convergence reads one revision per declared cache per applied
    /// row — per row, per projection plane — and a one-at-a-time shape there is the same
    /// one-round-trip-per-row cost as on the write path. Ids with no live row are simply absent
    /// from the result.
    /// </summary>
    async Task<IReadOnlyDictionary<string, AuthorityRevisionMark>> LoadRevisionsAsync(
        AuthorityEntityInfo entity,
        IReadOnlyCollection<string> recordIds,
        CancellationToken ct)
    {
        // Ordinal keys, exactly as in LoadManyAsync, so the same id spelling finds the same mark
        // in both results.
        var marks = new Dictionary<string, AuthorityRevisionMark>(StringComparer.Ordinal);
        // One LoadRevisionAsync per id, sequentially. While LoadRevisionAsync keeps its default
        // (always null), this returns an empty dictionary for any input. A port that wants batched
        // revisions must override at least one of the two methods.
        foreach (var recordId in recordIds)
        {
            // Dispatches to the implementing port's LoadRevisionAsync, so an override of only the
            // single-id method is picked up here.
            var mark = await LoadRevisionAsync(entity, recordId, ct);
            // A null mark (record absent) is omitted, never stored. A missing key therefore means
            // "no live row", not "revision zero".
            if (mark is not null) marks[recordId] = mark;
        }
        // For an empty id collection this is an empty dictionary and no port call is made.
        return marks;
    }

    /// <summary>
    /// The read behind a bulk delete's selection: every row of the requesting environment that can be a
    /// target, already merged with the caller's not-yet-committed <paramref name="overlay"/> (a change
    /// batch's inserts/updates, checked first so a patch by
    /// secondary key sees the record it just wrote). The facade owns the filter semantics — equality
    /// keys, reference links, lifecycle flags, the pinned epoch, and the post-read fence — and asks
    /// only for the rows; the port pushes down what its native query language can, but honours a
    /// growth guard <em>after</em> the overlay is applied so an uncommitted write cannot slip past a
    /// result-size limit. The default does not support a bulk selection.
    /// </summary>
    Task<IReadOnlyList<AuthorityBulkRow>> SelectMatchingAsync(
        AuthorityEntityInfo entity,
        AuthorityBulkSelection selection,
        IReadOnlyList<AuthorityView> overlay,
        CancellationToken ct)
        => throw new NotSupportedException("This record port does not select rows for a bulk delete.");

    /// <summary>
    /// The reference guard for a bulk delete (domain.md incoming references): confirm, across every
    /// entity in the model, that no row outside <paramref name="recordIds"/> still references any of
    /// them — the bulk counterpart of the single-delete reference check. The default permits the
    /// deletion: correct only where no row can reference across entities. A port overrides it where
    /// reference data is stored, which refuses a delete that would otherwise orphan a referrer.
    /// <para>The facade's preflight makes this read-only over the request-time rows; it does not take
    /// a durable claim over those rows against every other writer. Under concurrency the guard is
    /// best-effort only when something writes inside one of that preflight's reads — the database
    /// port's claimed services (<c>AuthorityServices.cs</c>) are the exception — so the delete's
    /// <em>own</em> in-transaction reference guard, a part of each port's delete transaction, is the
    /// authoritative backstop: it never lets a committed delete orphan a reference.</para>
    /// </summary>
    Task EnsureNoOutsideReferenceAsync(
        AuthorityEntityInfo entity,
        IReadOnlyCollection<string> recordIds,
        CancellationToken ct)
        => Task.CompletedTask;

    /// <summary>
    /// Deletes several rows from the requesting environment in one atomic unit of work and
    /// fenced like <see cref="PersistAsync"/> — every row or none, so the batch shares one
    /// conflict domain (windowed-delete-and-declarations.md's <c>deleteMatching</c>), still
    /// preceded by the marker's durable claim like any other owner-fenced commit (transaction.md
    /// § Indeterminate Updates, declarations.md's <c>opSeq</c>): the supplied <paramref name="marker"/> is reserved
    /// <i>before</i> the deletion is applied, so a retry under the same <c>opSeq</c>/payload
    /// replays this exact result — set-delete is idempotent over results — and a different payload
    /// is refused, rather than the marker landing only after the delete already happened. <paramref
    /// name="revision"/> is the epoch's latest committed revision, consumed once. The caller
    /// supplies a producer-owned fencing proof: this call reserves the marker and removes the rows while that
    /// proof is still current; it neither acquires nor releases the owner (fencing_and_liveness.md § Liveness).
    /// A bulk physical delete is final rather than restorable. The default declines every row: a port
    /// that cannot both fence
    /// the write and keep the marker participating in that enclosing transaction's retry/replay
    /// boundary returns no outgoing transaction context, and overriding the single-target
    /// primitives is not a substitute. <paramref
    /// name="recordIds"/> is the already-resolved target set, so a port must not
    /// re-impose its own list bound here; it performs the
    /// transactional referent-removal step atomically with
    /// the row's own existence predicate — never a fixed result limit over the whole
    /// transaction — and treats each id with no live or restorable row as
    /// an idempotent no-op, never a failure (deleteMatching is a set-delete command).
    /// Physical deletion removes only the
    /// entity instance's incident platform side tables and committed evidence plus the instance row so a
    /// later create cannot resurrect stale identity or per-instance broker state.
    /// Each of the <paramref name="snapshots"/> carries the candidate's observed payload as the
    /// caller's selection read it; the transaction verifies each target still matches before
    /// removing it, so a target replaced mid-window is never a partial delete.
    /// </summary>
    Task<MarkedCommit<IReadOnlyList<AuthorityLinkedRow>>> DeleteManyAsync(
        AuthorityGrant grant,
        AuthorityEntityInfo entity,
        IReadOnlyCollection<string> recordIds,
        long revision,
        OperationMarker marker,
        CancellationToken ct,
        IReadOnlyDictionary<string, IReadOnlyDictionary<string, object?>>? snapshots = null)
        => throw new NotSupportedException("This record port does not delete rows in bulk.");

    /// <summary>
    /// Applies <paramref name="states"/> — each an existing definition's target row already
    /// evaluated by the facade — advancing
    /// <paramref name="revision"/> once against this epoch's sequence exactly like every other
    /// commit, fenced by <paramref name="grant"/> the same way (fencing_and_liveness.md's
    /// shutdown barrier). The default declines every row, for the same lease/fence enforcement
    /// reason and for the same reason as <see cref="DeleteManyAsync"/>'s default: overriding the
    /// single-target primitives is not a substitute, since those carry no batch-wide
    /// all-or-nothing guarantee.
    /// A marked result uses every port's ordinary one outcome boundary with a supplied marker; handing
    /// <see cref="OperationMarker.None"/> preserves the unmarked setup/test path.
    /// </summary>
    Task<MarkedCommit<bool>> WriteManyAsync(
        AuthorityGrant grant,
        AuthorityEntityInfo entity,
        IReadOnlyList<AuthorityState> states,
        long revision,
        OperationMarker marker,
        CancellationToken ct)
        => throw new NotSupportedException("This record port does not write rows in bulk.");
}

/// <summary>
/// Receives the adopter's durable state mutation evidence records accepted by the authority,
/// after its row commits (derived_data.md's two-phase checkpoint model / change_publication.md's
/// change-log placement). <see cref="AcceptedAsync"/> is the first phase:
/// <c>PersistentChangeSink</c> durably appends every record for a cause-less principal before
/// responding, and process-locally publishes only a cause-less principal's record the response's
/// wait already proves durable; causal (derived-cache) records are recorded for the
/// derived-data worker and not published from here. <see cref="PersistedAsync"/> is
/// the second phase — it acknowledges the received record once it is actually shipped
/// (idempotent by epoch+revision+record id), and side-car work (derived-data declarations,
/// reporting route processing, cause-aware publication) hooks in here rather than as a separate
/// tailer. <see cref="BulkWrittenAsync"/> is the same acceptance signal for a whole bulk-write
/// batch at once: <see cref="BulkWrittenAsync"/>'s interface default fans the batch out as
/// individual <see cref="PersistedAsync"/> calls for a sink with no native batch path to
/// override.
/// </summary>
public interface IAuthorityChangeSink
{
    /// <summary>
    /// Captures the <i>calling</i> request's principal identity — its request id and outward
    /// idempotency key (change_publication.md's authority_contract.md's <c>(domain, key)</c>
    /// change_publication.md scope) — at the point the request awaits
    /// <see cref="AcceptedAsync"/>/<see cref="PersistedAsync"/> on this thread, for a caller that
    /// fans a batch of rows' notifications across several durable state mutation evidence records
    /// and needs every one of them, to carry the <i>same</i> principal identity its sequential counterpart would
    /// have captured fresh per row.
    /// change_publication.md's <i>Single writer</i> discipline: reading the principal's
    /// <see cref="AsyncLocal{T}"/> ambient from a worker context the batch fans out onto (not the
    /// request's own thread) silently drops the causation chain, which a downstream
    /// platform-maintained derived cache then treats as a cause-less commit and rejects — the
    /// rejection the two-phase checkpoint is specifically designed to avoid — so a sink that
    /// honors this method must read it exactly once, on the calling thread, and thread the
    /// returned token through the rest of the batch rather than rereading the ambient inside
    /// each record's own call. A sink with no principal identity of its own returns
    /// <see langword="null"/>; a sink that ignores the returned context entirely simply passes
    /// it back unused.
    /// </summary>
    object? CaptureContext();

    /// <summary>
    /// The first phase for one accepted row. <paramref name="previous"/> is the prior row's
    /// payload, <c>null</c> when the row was created.
    /// </summary>
    Task AcceptedAsync(AuthorityEntityInfo entity, AuthorityState state, long revision, string epoch, IReadOnlyDictionary<string, object?>? previous, CancellationToken ct);

    /// <summary>
    /// <paramref name="context"/> is a whole-batch override of the principal identity
    /// <see cref="CaptureContext"/> read at the call site — non-null only when a worker-context
    /// caller (a row's notification) handed the batch's own captured token through, since the
    /// ambient the worker would otherwise read at its own entry is already gone by then — and
    /// null everywhere else, where the sink resolves identity itself exactly as it always has.
    /// </summary>
    Task PersistedAsync(AuthorityEntityInfo entity, AuthorityState state, long revision, string epoch, object? context, CancellationToken ct);

    /// <summary>
    /// One delete-delta published for a bulk delete (change_publication.md § The fallback), under
    /// that same revision's own dependency graph and serialization domain, without inflating that
    /// delta's own byte/return bound with N per-row notifications no consumer could cheaply
    /// receive. The default does nothing (a sink with no native bulk-delta path).
    /// </summary>
    Task BulkDeletedAsync(AuthorityEntityInfo entity, AuthorityBulkDeletion deletion, string epoch, CancellationToken ct)
        => Task.CompletedTask;

    /// <summary>
    /// The one-level implicit-link membership delta an accepted mutation changed — derived_data.md's
    /// reverse-edge invalidation input (link resolution extends the <see cref="AuthorityState"/>
    /// payload, not a separate spanning entity mutation evidence record), published as the same revision's
    /// second dependency node so a consumer can subscribe by dependency node
    /// alone (the bulk-delta shape). The default declines: a sink with no
    /// native dependency-node path names no record — correct where no derived cache subscribes.
    /// </summary>
    Task LinksChangedAsync(AuthorityEntityInfo entity, AuthorityState state, long revision, string epoch, CancellationToken ct)
        => Task.CompletedTask;

    /// <summary>
    /// <paramref name="context"/> mirrors <see cref="PersistedAsync"/>'s whole-batch override for
    /// the caller's captured principal identity (change_publication.md's link-delta
    /// <c>(domain, key)</c> scope) — a link-discovery create's worker-context path can't read its
    /// own captured ambient at this call's own entry. The default ignores it and delegates to the
    /// overload without a context, so a sink with no per-call identity token to honor is
    /// unchanged.
    /// </summary>
    Task LinksChangedAsync(AuthorityEntityInfo entity, AuthorityState state, long revision, string epoch, object? context, CancellationToken ct)
        => LinksChangedAsync(entity, state, revision, epoch, ct);

    /// <summary>
    /// One whole-batch acknowledgment for a bulk-write batch. A sink with its own replayable
    /// outbox (cause-less change-log rows, or derived-data's accepted-checkpoint) can acknowledge
    /// the whole batch once instead of one database round trip per row; the default calls
    /// <see cref="PersistedAsync"/> for each row in turn.
    /// </summary>
    async Task BulkWrittenAsync(AuthorityEntityInfo entity, IReadOnlyList<AuthorityBulkWrittenRow> rows, long revision, string epoch, object? context, CancellationToken ct)
    {
        // The fallback acknowledges rows one by one, in list order, all under the batch's single
        // revision, epoch and captured context. Every row therefore carries the same principal
        // identity instead of each call rereading the ambient. PersistedAsync takes no previous
        // payload, so each row's Previous is not forwarded on this path. An exception stops the
        // remaining rows, and an empty batch publishes nothing.
        foreach (var row in rows)
            await PersistedAsync(entity, row.State, revision, epoch, context, ct);
    }
}

/// <summary>
/// The placeholder sink a host that declares no change-publication role wires — no change-log
/// writes and no implicit-link discovery. A host that does declare a role must substitute the
/// persistent sink (the persistence package's <c>PersistentChangeSink</c>); this remains the only
/// sink for a host with neither.
/// </summary>
public sealed class NoopAuthorityChangeSink : IAuthorityChangeSink
{
    /// <summary>
    /// Holds no state, so one shared instance serves every host that wires it.
    /// </summary>
    public static readonly NoopAuthorityChangeSink Instance = new();
    /// <summary>
    /// Null is the "no principal identity" answer the CaptureContext contract allows; callers must
    /// pass it through unchanged, not treat it as an error.
    /// </summary>
    public object? CaptureContext() => null;
    /// <summary>
    /// Completes synchronously and records nothing. The bulk, link and bulk-write members come from
    /// the interface defaults. They are reachable only through an IAuthorityChangeSink reference,
    /// not through a NoopAuthorityChangeSink-typed variable. The BulkWrittenAsync default lands
    /// back on the no-op PersistedAsync below.
    /// </summary>
    public Task AcceptedAsync(AuthorityEntityInfo entity, AuthorityState state, long revision, string epoch, IReadOnlyDictionary<string, object?>? previous, CancellationToken ct)
        => Task.CompletedTask;

    public Task PersistedAsync(AuthorityEntityInfo entity, AuthorityState state, long revision, string epoch, object? context, CancellationToken ct)
        => Task.CompletedTask;
}
