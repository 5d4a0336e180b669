namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// What a deliberate declaration removal will destroy — a record type, optionally through one of
/// its fields. The caller carries this out-of-band; the declaration drops only after they confirm
/// the blast, and the atomic apply re-checks which was true at the moment it locked.
/// </summary>
public abstract record RecordsTeardownIntent
{
    /// <summary>
    /// Names a record type whose storage the removal destroys, together with the relation field
    /// names the intent also lists for confirmation.
    /// </summary>
    public sealed record DropStorage(RecordsElementRef Element, IReadOnlyList<string> RelationFields) : RecordsTeardownIntent;

    /// <summary>
    /// Names a record type whose storage is renamed; From holds the earlier name that must still
    /// match.
    /// </summary>
    public sealed record RenameStorage(RecordsElementRef Element, string From) : RecordsTeardownIntent;

    /// <summary>Names a field whose declared source changes.</summary>
    public sealed record RenameField(RecordsElementRef Owner, string From, string To) : RecordsTeardownIntent;

    /// <summary>Names a field that will no longer be declared.</summary>
    public sealed record DropField(RecordsElementRef Owner, string Field, RecordsFieldKind Kind)
        : RecordsTeardownIntent;

    /// <summary>Names a field whose declared type changes while kept.</summary>
    public sealed record RetypeField(RecordsElementRef Owner, string Field, string DeclaredType)
        : RecordsTeardownIntent;
}

/// <summary>
/// What an intent was asked to confirm exists — so a silent miss (typo, wrong case, wrong kind)
/// surfaces as a failure rather than passing while a data-bearing field's type/shape changes anyway.
/// </summary>
public sealed record RecordsElementRef(RecordsElementKind Kind, string Id, string? Name);
