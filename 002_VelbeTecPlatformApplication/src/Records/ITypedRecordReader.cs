using VelbeTec.Platform.Domain.Schemas;

namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// Reads entities back out of their per-(project, env) table.
/// </summary>
public interface ITypedRecordReader
{
    /// <summary>
    /// Read parts AND outbound links for a batch of parent records.
    /// </summary>
    Task<IReadOnlyDictionary<string, RecordCollections>> ReadCollectionsAsync(
        TableDefinition entity, string env,
        IReadOnlyList<string> recordIds, CancellationToken ct);

    /// <summary>
    /// A null result means no row for the id. ReadByIdsAsync relies on this to skip missing ids.
    /// </summary>
    Task<RecordSnapshot?> ReadByIdAsync(
        TableDefinition entity,
        string env,
        string syntheticId,
        IReadOnlyDictionary<string, object?>? legacyDataHint,
        CancellationToken ct,
        string? ownerPlayerId = null);

    /// <summary>
    /// Read the part rows stored under an owning parent's inclusion field.
    /// </summary>
    Task<IReadOnlyList<Dictionary<string, object?>>> ReadPartsAsync(
        TableDefinition entity,
        string env,
        FieldDefinition inclusionField,
        string parentSyntheticId,
        IReadOnlyDictionary<string, object?>? legacyDataHint,
        CancellationToken ct);

    /// <summary>
    /// Read a parent's outbound-link collection for a relation field.
    /// </summary>
    Task<IReadOnlyList<string>> ReadLinksAsync(
        TableDefinition parent,
        string env,
        FieldDefinition relationField,
        string parentSyntheticId,
        IReadOnlyDictionary<string, object?>? legacyDataHint,
        CancellationToken ct);

    /// <summary>
    /// Reverse lookup for a collection link: the parents that link to
    /// <paramref name="childId"/>.
    /// </summary>
    Task<IReadOnlyList<string>> ReadParentsLinkingToAsync(
        TableDefinition parent,
        string env,
        FieldDefinition relationField,
        string childId,
        CancellationToken ct);

    /// <summary>
    /// Reverse lookup across a part's inclusion+relation pair: every owning
    /// parent whose <paramref name="inclusionField"/> part rows reference
    /// <paramref name="childId"/> under <paramref name="relationField"/>.
    /// </summary>
    Task<IReadOnlyList<string>> ReadParentsLinkingToPartRelationAsync(
        TableDefinition parent,
        string env,
        FieldDefinition inclusionField,
        FieldDefinition relationField,
        string childId,
        CancellationToken ct);

    /// <summary>
    /// List records for an entity in an env — one page (<paramref name="offset"/>
    /// / <paramref name="limit"/>).
    /// </summary>
    Task<RecordPage> ListAsync(
        TableDefinition entity,
        string env,
        int offset,
        int limit,
        string? q,
        IReadOnlyList<RecordQueryFilter>? filters,
        IReadOnlyList<RecordQuerySort>? sort,
        CancellationToken ct,
        string? ownerPlayerId = null);

    /// <summary>
    /// Like <see cref="ListAsync"/>, with the given overlays applied to the page.
    /// </summary>
    Task<RecordPage> ListOverlaidAsync(
        TableDefinition entity,
        string env,
        int offset,
        int limit,
        string? q,
        IReadOnlyList<RecordQueryFilter>? filters,
        IReadOnlyList<RecordQuerySort>? sort,
        IReadOnlyList<RecordOverlay> overlay,
        CancellationToken ct,
        string? ownerPlayerId = null);

    /// <summary>
    /// Records whose <paramref name="key"/> field equals
    /// <paramref name="value"/>, at most <paramref name="limit"/>.
    /// </summary>
    Task<IReadOnlyList<RecordSnapshot>> FindByKeyAsync(
        TableDefinition entity,
        string env,
        FieldDefinition key,
        string value,
        int limit,
        CancellationToken ct,
        string? ownerPlayerId = null);

    /// <summary>
    /// Takes no offset or limit, unlike ListAsync, so it returns every match in one list.
    /// </summary>
    Task<IReadOnlyList<RecordSnapshot>> ReadMatchingAsync(
        TableDefinition entity,
        string env,
        string? q,
        IReadOnlyList<RecordQueryFilter>? filters,
        CancellationToken ct,
        string? ownerPlayerId = null);

    Task<IReadOnlyDictionary<string, IReadOnlyDictionary<string, IReadOnlyList<string>>>> ReadLinksOfManyAsync(
        TableDefinition parent,
        string env,
        IReadOnlyCollection<string> parentIds,
        CancellationToken ct);

    Task<InboundReference?> FindInboundReferenceAsync(
        TableDefinition target,
        string env,
        IReadOnlyCollection<string> childIds,
        CancellationToken ct);

    Task<IReadOnlyList<string>> DistinctOwnersAsync(
        TableDefinition entity,
        string env,
        int limit,
        CancellationToken ct);

    Task<int?> CountAsync(
        TableDefinition entity,
        string env,
        CancellationToken ct);

    Task<IReadOnlyList<string>> ReadIdsAsync(
        TableDefinition entity,
        string env,
        int limit,
        CancellationToken ct);

    Task<int?> CountOwnedByAsync(
        TableDefinition entity,
        string env,
        string ownerPlayerId,
        CancellationToken ct);

    /// <summary>
    /// Record snapshots for a known id set, preserving
    /// <paramref name="syntheticIds"/> order and skipping ids with no row.
    /// </summary>
    async Task<IReadOnlyList<RecordSnapshot>> ReadByIdsAsync(
        TableDefinition entity,
        string env,
        IReadOnlyCollection<string> syntheticIds,
        CancellationToken ct)
    {
        // Capacity is the id count. The result can be shorter because ids with no row are dropped.
        // Duplicate ids are not merged and yield repeated snapshots.
        var rows = new List<RecordSnapshot>(syntheticIds.Count);
        // Ids are read one at a time and awaited in turn, so N ids cost N ReadByIdAsync calls and
        // input order is kept.
        foreach (var id in syntheticIds)
        {
            // Passes no legacy data hint and leaves the owner id at its default.
            var snapshot = await ReadByIdAsync(entity, env, id, null, ct);
            if (snapshot is not null) rows.Add(snapshot);
        }

        // An empty id set returns an empty list without calling ReadByIdAsync.
        return rows;
    }

    /// <summary>
    /// For each distinct value in <paramref name="values"/>, the ids of the
    /// records whose <paramref name="key"/> field equals it — one
    /// <see cref="FindByKeyAsync"/> probe per value.
    /// </summary>
    async Task<IReadOnlyDictionary<string, IReadOnlyList<string>>> FindIdsByKeysAsync(
        TableDefinition entity,
        string env,
        FieldDefinition key,
        IReadOnlyCollection<string> values,
        int limit,
        CancellationToken ct,
        string? ownerPlayerId = null)
    {
        // Uses the ordinal comparer to match the Distinct below, so keys and probes agree on
        // equality.
        var ids = new Dictionary<string, IReadOnlyList<string>>(StringComparer.Ordinal);
        // Duplicates are probed once, and case differences count as distinct values. For example,
        // {"a","a","A"} gives two probes and two keys.
        foreach (var value in values.Distinct(StringComparer.Ordinal))
        {
            // Each value always gets an entry, so a value with no match maps to an empty list
            // rather than being absent. Each list holds at most limit ids, as passed to
            // FindByKeyAsync.
            ids[value] = (await FindByKeyAsync(entity, env, key, value, limit, ct, ownerPlayerId))
                .Select(r => r.Id).ToList();
        }

        return ids;
    }
}
