namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// Application-visible snapshot of one typed state row (PRC-037 §3.5 target / §4.3): the
/// record id, its full payload, the committed row's own PRC-018 <c>CreatedAt</c> /
/// <c>UpdatedAt</c> (the v12/v16 normalized response-read authority; the generic
/// <c>records</c> envelope fallback is gone with the columns), and the row owner as the v2
/// identity field when the definition is owner-scoped. Maintained inline-state records read
/// their inline-state table directly; no generic authority store is consulted.
///
/// <c>SchemaRef</c> / <c>SchemaVersion</c> are the row's persisted stamp, read for the owning
/// definition's snapshot only. Normal reads stamp them null — the definition's own name and
/// version ride envelope <c>meta["schemaRef"]</c> / <c>meta["schemaVersion"]</c> instead, and
/// <c>SchemaRef</c> is gone from the top-level record object (PRC-037 §1.3/4) in favour of
/// exactly one top-level <c>schemaVersion:number</c>.
/// </summary>
public sealed record RecordSnapshot(
    string Id,
    Dictionary<string, object> Data,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    string? OwnerPlayerId = null,
    string? SchemaRef = null,
    int? SchemaVersion = null);

/// <summary>A page of SELECT_ALL state-row results and its pre-page total (PRC-037 §3.1,
/// PKC-073).</summary>
public sealed record RecordPage(IReadOnlyList<RecordSnapshot> Rows, int Total);

/// <summary>
/// Write-only virtual override merged over state rows (PRC-017, PRC-004 §4.5, CSL-023 §4.11).
/// Produced from a marked dependency with a non-strict-latest <c>versionMatch</c>, or from a
/// compiled name-binding entry that suppresses a definition-scope sibling (PRC-059); a
/// same-name lexicator-earlier choice (PRC-061) needs no overlay. Never composed into
/// strict typed rows: overlays that name no payload fields are not contributed to a strict
/// projection's typed row at all — the N3 strict-only layered contribution (CSL-023) folds
/// present fields and a whole-record tombstone into the projection's typed output directly
/// instead. The PRC-047 manifest is a distinct future domain surface and is not this overlay.
/// </summary>
public sealed record RecordOverlay(
    string Id,
    // null = deletion tombstone (PRC-004 §4.5)
    IReadOnlyDictionary<string, object> Fields,
    string? OwnerPlayerId,
    DateTime? CreatedAt,
    DateTime? UpdatedAt)
{
    /// <summary>
    /// Only a null Fields marks a whole-record deletion tombstone. An empty dictionary is not a
    /// tombstone: it is an overlay that names no payload fields. Fields is declared non-nullable,
    /// so under nullable annotations a null argument only draws a compiler warning and still
    /// constructs the record. Check Deleted before reading Fields, because on a tombstone Fields is
    /// null.
    /// </summary>
    public bool Deleted => Fields == null;
}
