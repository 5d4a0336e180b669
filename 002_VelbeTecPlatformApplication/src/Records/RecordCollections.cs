namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// Everything about one parent row that is kept outside its own table:
/// the part rows and the link collections, each keyed by the relation / part
/// entity's own name.
/// </summary>
public sealed record RecordCollections(
    IReadOnlyDictionary<string, IReadOnlyList<Dictionary<string, object?>>> Parts,
    IReadOnlyDictionary<string, IReadOnlyList<string>> Links);
