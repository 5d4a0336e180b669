namespace VelbeTec.Platform.Application.Records;

/// <summary>One resolved filter clause of a typed records read (the validated form of <see cref="QueryFilterDto"/>).</summary>
/// <param name="Value2">Upper bound for <see cref="QueryOp.Between"/>; unused by other operators.</param>
public sealed record RecordQueryFilter(
    string Field,
    QueryOp Op,
    object? Value,
    object? Value2 = null);

/// <summary>One resolved sort term of a typed records read.</summary>
public sealed record RecordQuerySort(
    string Field,
    QueryDir Dir);

/// <summary>A row of another entity that still points at one of the given child records.</summary>
public sealed record InboundReference(
    string EntityId,
    string RecordId,
    string FieldName,
    string ChildId);

/// <summary>Outcome of a bulk hard delete: the ids removed, and those skipped because they changed after the bound.</summary>
public sealed record BulkDeleteOutcome(
    IReadOnlyList<string> DeletedIds,
    IReadOnlyList<string> SkippedIds);

/// <summary>Records of one entity whose references were unlinked by a delete, drained for follow-up.</summary>
public sealed record UnlinkedReferences(
    string EntityId,
    IReadOnlyList<string> RecordIds);
