using VelbeTec.Platform.Application.Common;
using VelbeTec.Platform.Application.Records;

namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>
/// Every record call is scoped to one (projectId, env, entityId) table. ownerPlayerId narrows a
/// call to one player's rows and ownerBypass lifts that narrowing. The default for ownerBypass is
/// not the same everywhere: reads, patches and deletes default it to false, while
/// MatchNaturalKeyAsync and both upserts default it to true.
/// </summary>
public interface IRecordsService
{
    /// <summary>
    /// Takes no AclSubject and no owner arguments, unlike the record reads below.
    /// </summary>
    Task<IReadOnlyList<DataTableDto>> ListTablesAsync(string projectId, string env, CancellationToken ct);
    /// <summary>Write ownership gate for hosted entry points (cell writes / deletes / client row reads), shared with the table + per-cell write paths.</summary>
    Task EnsureWriteAllowedAsync(string projectId, string env, string entityId, AclSubject subject, CancellationToken ct, string? ownerPlayerId = null);
    /// <summary>Read ownership gate for hosted entry points (cell writes / client row reads).</summary>
    Task EnsureReadAllowedAsync(string projectId, string env, string entityId, AclSubject subject, CancellationToken ct);
    /// <summary>Owner-read for ownership-isolated parts (inclusion rows + link pivots live in the parent table): ensure <paramref name="recordId"/> exists AND sits in the player's own scope (mirrors <see cref="GetAsync"/>/<see cref="ListAsync"/> ownership rule) — a public read capability never reads another player's parent table.</summary>
    Task EnsureParentInOwnerScopeAsync(string projectId, string env, string entityId, string recordId, bool write, string? ownerPlayerId, bool ownerBypass, CancellationToken ct);
    /// <summary>
    /// ownerBypass defaults to false, so a hosted caller that omits it stays inside the
    /// ownerPlayerId scope. Operator routes must pass true themselves.
    /// </summary>
    Task<Page<RecordDto>> ListAsync(string projectId, string env, string entityId, RecordsFilter f, AclSubject subject, CancellationToken ct, string? ownerPlayerId = null, bool ownerBypass = false, string? ownerEquals = null);
    /// <summary>Read-capability advanced query (POST body instead of GET query-string operators). Applies the
    /// hosted ownership scope like <see cref="ListAsync"/>, then POST-body sort, cursor paging and optional field projection.</summary>
    Task<Page<RecordDto>> QueryAsync(string projectId, string env, string entityId, QueryRequestDto req, AclSubject subject, CancellationToken ct, string? ownerPlayerId = null, bool ownerBypass = false, string? ownerEquals = null);
    /// <summary>
    /// Takes no subject and no owner scope, so the caller decides who may see the full owner list.
    /// </summary>
    Task<IReadOnlyList<string>> ListOwnersAsync(string projectId, string env, string entityId, CancellationToken ct);
    /// <summary>
    /// Returns a list rather than a single row, so callers must handle zero or several matches.
    /// ownerBypass defaults to true here, unlike GetByNaturalKeyAsync.
    /// </summary>
    Task<IReadOnlyList<RecordDto>> MatchNaturalKeyAsync(string projectId, string env, string entityId, string field, string value, CancellationToken ct, string? ownerPlayerId = null, bool ownerBypass = true);
    /// <summary>
    /// The result is a non-nullable RecordDto, so an unknown recordId is never reported as null.
    /// fields and expand are optional.
    /// </summary>
    Task<RecordDto> GetAsync(string projectId, string env, string entityId, string recordId, string? expand, AclSubject subject, CancellationToken ct, string? ownerPlayerId = null, bool ownerBypass = false, string? fields = null);
    /// <summary>
    /// Natural-key form of GetAsync with the same ownership defaults. ownerBypass is false unless
    /// the caller sets it.
    /// </summary>
    Task<RecordDto> GetByNaturalKeyAsync(string projectId, string env, string entityId, string field, string value, string? expand, AclSubject subject, CancellationToken ct, string? ownerPlayerId = null, bool ownerBypass = false, string? fields = null);
    /// <summary>actingPlayerId = caller's resolved player (a client): stamps the player-owner field if missing, and scopes personal writes.</summary>
    Task<RecordDto> CreateAsync(string projectId, string env, string entityId, IReadOnlyDictionary<string, object?> body, CancellationToken ct, string? id = null, string? actingPlayerId = null, bool acceptedEarlier = false);
    /// <summary>
    /// Bulk counterpart of CreateAsync with the same actingPlayerId stamping. The result is a DTO
    /// rather than the created rows.
    /// </summary>
    Task<BulkCreateRecordsResultDto> BulkCreateAsync(string projectId, string env, string entityId, BulkCreateRecordsRequest req, CancellationToken ct, string? actingPlayerId = null, IReadOnlyList<string>? acceptedIds = null);
    /// <summary>Idempotent create-or-update keyed by natural key. If body.id (or ?id=) matches an existing row, updates it; else creates.
    /// actingPlayerId mirrors CreateAsync; ownerPlayerId / ownerBypass scope the match for actor-owned tables.</summary>
    Task<UpsertRecordResultDto> UpsertByNaturalKeyAsync(string projectId, string env, string entityId, UpsertRecordRequest req, CancellationToken ct, string? actingPlayerId = null, string? ownerPlayerId = null, bool ownerBypass = true);
    /// <summary>
    /// Bulk form of UpsertByNaturalKeyAsync. ownerBypass again defaults to true, so an unscoped
    /// caller matches rows of every owner.
    /// </summary>
    Task<BulkUpsertRecordsResultDto> BulkUpsertByNaturalKeyAsync(string projectId, string env, string entityId, BulkUpsertRecordsRequest req, CancellationToken ct, string? actingPlayerId = null, string? ownerPlayerId = null, bool ownerBypass = true);
    /// <summary>
    /// Patch and delete by natural key default ownerBypass to false, the opposite of the upserts
    /// above.
    /// </summary>
    Task<RecordDto> PatchByNaturalKeyAsync(string projectId, string env, string entityId, string field, string value, IReadOnlyDictionary<string, object?> patch, CancellationToken ct, string? ownerPlayerId = null, bool ownerBypass = false);
    /// <summary>
    /// Same ownership defaults as PatchByNaturalKeyAsync.
    /// </summary>
    Task DeleteByNaturalKeyAsync(string projectId, string env, string entityId, string field, string value, CancellationToken ct, string? ownerPlayerId = null, bool ownerBypass = false);
    /// <summary>
    /// Patch by record id. The non-nullable return means an unknown id is never signalled by null.
    /// </summary>
    Task<RecordDto> PatchAsync(string projectId, string env, string entityId, string recordId, IReadOnlyDictionary<string, object?> patch, CancellationToken ct, string? ownerPlayerId = null, bool ownerBypass = false);
    /// <summary>Atomic server-side counter write; <paramref name="deltas"/> may be negative.</summary>
    Task<RecordDto> IncrementAsync(string projectId, string env, string entityId, string recordId, IReadOnlyDictionary<string, long> deltas, CancellationToken ct, string? ownerPlayerId = null, bool ownerBypass = false);
    /// <summary>
    /// Removes one row by id. ClearAsync below removes every row and ignores ownership.
    /// </summary>
    Task DeleteAsync(string projectId, string env, string entityId, string recordId, CancellationToken ct, string? ownerPlayerId = null, bool ownerBypass = false);
    /// <summary>Removes every record in (projectId, env, entityId); ownership-agnostic; caller encodes ownerBypass at the route.</summary>
    Task<int> ClearAsync(string projectId, string env, string entityId, CancellationToken ct);
    /// <summary>Filtered mass-delete: exactly the rows matching <paramref name="req"/>'s filter (spelled like the list
    /// query operators). Never cascades. Without ownerBypass a player's caller can't delete another player's rows.</summary>
    Task<DeleteByFilterResultDto> DeleteByFilterAsync(string projectId, string env, string entityId, DeleteByFilterRequest req, CancellationToken ct, string? ownerPlayerId = null, bool ownerBypass = false);
    /// <summary>
    /// The result is nullable, unlike GetAsync, so callers must handle null.
    /// </summary>
    Task<RecordIncludesDto?> GetIncludesAsync(string projectId, string env, string entityId, string recordId, CancellationToken ct);
    /// <summary>Inclusion read: the container's own 'rows' tab, in position order. GetIncludesAsync never inlines 'rows'; this is its sibling read.</summary>
    Task<IReadOnlyList<RecordDto>> ListInclusionAsync(string projectId, string env, string entityId, string recordId, string field, CancellationToken ct);
    /// <summary>
    /// Adds a single part. ReplaceInclusionAsync rewrites the whole list in its final order
    /// instead.
    /// </summary>
    Task<RecordDto> AddInclusionAsync(string projectId, string env, string entityId, string recordId, string field, IReadOnlyDictionary<string, object?> part, CancellationToken ct);
    /// <summary>Ordered-children save: one PUT carrying the whole list in its final order — delete the 'rows' tab, insert each part in the given order; returns the saved rows (positions assigned) so the editor renders without a refetch.</summary>
    Task<IReadOnlyList<RecordDto>> ReplaceInclusionAsync(string projectId, string env, string entityId, string recordId, string field, IReadOnlyList<Dictionary<string, object?>> parts, CancellationToken ct);
    /// <summary>
    /// Takes no player or ownership arguments. Gate the caller with EnsureParentInOwnerScopeAsync
    /// first when needed.
    /// </summary>
    Task ClearInclusionAsync(string projectId, string env, string entityId, string recordId, string field, CancellationToken ct);
    /// <summary>Server-stamped modified_at of one record.</summary>
    Task<DateTime> GetRecordVersionAsync(string projectId, string env, string entityId, string recordId, CancellationToken ct);
    /// <summary>Set display order of the child rows under (recordId,field) — the inclusion-array shape (rendered as parts). Renumbers positions 0..n-1.</summary>
    Task<IReadOnlyList<RecordDto>> ReorderInclusionAsync(string projectId, string env, string entityId, string recordId, string field, IReadOnlyList<string> order, CancellationToken ct);
    /// <summary>Read one inclusion row by ITS OWN record id (payload.id): GET /rows/{partId}.</summary>
    Task<RecordDto?> GetInclusionRowAsync(string projectId, string env, string entityId, string recordId, string field, string partId, CancellationToken ct);
    /// <summary>Merge <paramref name="patch"/> into one inclusion row by its own id.</summary>
    Task<RecordDto> PatchInclusionRowAsync(string projectId, string env, string entityId, string recordId, string field, string partId, IReadOnlyDictionary<string, object?> patch, CancellationToken ct);
    /// <summary>Delete one inclusion row by its own id. 404 if unknown.</summary>
    Task DeleteInclusionRowAsync(string projectId, string env, string entityId, string recordId, string field, string partId, CancellationToken ct);
    /// <summary>Linked rows that EMBED a given inclusion row (payload.part_ids contains partId), via the link table's inbound edges. [] = standalone part linked only via inclusion.</summary>
    Task<LinkSetDto> GetPartLinksAsync(string projectId, string env, string entityId, string recordId, string field, string partId, string relationField, CancellationToken ct);
    /// <summary>Attach linked (standalone) rows to an inclusion row. Each child appended ONCE and tagged with the part id (idempotent if already linked to another host).</summary>
    Task<LinkSetDto> ReplacePartLinksAsync(string projectId, string env, string entityId, string recordId, string field, string partId, string relationField, AddLinksRequest req, CancellationToken ct);
    /// <summary>
    /// Clears links for one relationField of one part only. Other relation fields of the same part
    /// are not named here.
    /// </summary>
    Task ClearPartLinksAsync(string projectId, string env, string entityId, string recordId, string field, string partId, string relationField, CancellationToken ct);
    /// <summary>Linked/association edges under a parent field (parent_record_id=recordId): bare ids + ordered row hydration.</summary>
    Task<LinkSetDto> GetLinksAsync(string projectId, string env, string entityId, string recordId, string field, CancellationToken ct);
    /// <summary>Append links under parent field; idempotent. Returns projection + hydrated rows.</summary>
    Task<LinkSetDto> AddLinksAsync(string projectId, string env, string entityId, string recordId, string field, AddLinksRequest req, CancellationToken ct);
    /// <summary>Bulk append — per-row attach against the (entity, field) relation declaration. Mirrors per-relation <see cref="AddLinksAsync"/> semantics across every named parent row: missing parents skip with a per-row error envelope; group results preserve input order.</summary>
    Task<BulkAddRelationLinksResultDto> BulkAddLinksAsync(string projectId, string env, string entityId, string field, BulkAddRelationLinksRequest req, CancellationToken ct);
    /// <summary>Replace all edges under parent field with given childIds (order preserved), then return LinkSetDto. Idempotent.</summary>
    Task<LinkSetDto> ReplaceLinksAsync(string projectId, string env, string entityId, string recordId, string field, AddLinksRequest req, CancellationToken ct);
    /// <summary>Remove every edge under parent field (children rows stay). 404 if no edges.</summary>
    Task ClearLinksAsync(string projectId, string env, string entityId, string recordId, string field, CancellationToken ct);
    /// <summary>Remove the unique (parent, childEntity(opt), childId) edge(s). 404 if none matched.</summary>
    Task RemoveLinkAsync(string projectId, string env, string entityId, string recordId, string field, string childId, CancellationToken ct);
    /// <summary>Set atomic display order of the edges under (recordId,field): renumber link.position 0..n-1; returns LinkSetDto rehydrated in new order.</summary>
    Task<LinkSetDto> ReorderLinksAsync(string projectId, string env, string entityId, string recordId, string field, IReadOnlyList<string> order, CancellationToken ct);
    /// <summary>Inbound edges inclusion(container→child) + links (→child); scans all tables in tenant. Read-tier.</summary>
    Task<IReadOnlyList<RecordReferenceDto>> GetReferencesAsync(string projectId, string env, string entityId, string recordId, CancellationToken ct);
    /// <summary>Singleton (settings/config) get: the one row for a singleton table; an EMPTY row (id null, data {}) when unset so readers get the same shape whether or not it has been written yet.</summary>
    Task<SingletonRecordDto> GetSingletonAsync(string projectId, string env, string entityId, AclSubject subject, CancellationToken ct);
    /// <summary>Singleton (settings/config) upsert: shallow-merges <paramref name="patch"/> into the single row, CREATING it on first write. Patch wins per key (replaces the whole value, not deep-merge); keys whose value is null are REMOVED; absent keys keep their current value. Operator-only.</summary>
    Task<SingletonRecordDto> PatchSingletonAsync(string projectId, string env, string entityId, IReadOnlyDictionary<string, object?> patch, CancellationToken ct);
    /// <summary>Saved views (named filter query strings) per table. Definitions live in the metadata-only `velbetec:system:schema@main` blob.</summary>
    Task<IReadOnlyList<SavedViewDto>> ListViewsAsync(string projectId, string entityId, CancellationToken ct);
    /// <summary>
    /// Views are keyed by project and entity with no env, so one definition is shared across envs.
    /// </summary>
    Task<SavedViewDto?> GetViewAsync(string projectId, string entityId, string viewId, CancellationToken ct);
    /// <summary>
    /// Takes no env, like every view call.
    /// </summary>
    Task<SavedViewDto> CreateViewAsync(string projectId, string entityId, SavedViewInputDto req, CancellationToken ct);
    /// <summary>
    /// Full replace for PUT. Fields the request omits are not kept, unlike PatchViewAsync.
    /// </summary>
    Task<SavedViewDto> ReplaceViewAsync(string projectId, string entityId, string viewId, SavedViewInputDto req, CancellationToken ct);
    /// <summary>Partial update of a saved view (PATCH /views/{viewId}): applies only the fields the request set (Query/Title/Notes/Order); omitted fields keep their current values. PUT remains full-replace.</summary>
    Task<SavedViewDto> PatchViewAsync(string projectId, string entityId, string viewId, SavedViewPatchDto req, CancellationToken ct);
    /// <summary>
    /// Removes a view by id within (projectId, entityId).
    /// </summary>
    Task DeleteViewAsync(string projectId, string entityId, string viewId, CancellationToken ct);
    /// <summary>
    /// Returns a job handle rather than the imported rows. Progress is read through GetJobAsync.
    /// </summary>
    Task<ImportJobDto> ImportAsync(string projectId, string env, string entityId, ImportRecordsRequest req, CancellationToken ct);
    /// <summary>
    /// Keyed by project and jobId only, with no env. The result is untyped and nullable.
    /// </summary>
    Task<object?> GetJobAsync(string projectId, string jobId, CancellationToken ct);
}
