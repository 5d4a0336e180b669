namespace VelbeTec.Platform.Application.Records;

/// <summary>One resolved filter clause of a typed records read (the validated form of <see cref="QueryFilterDto"/>).</summary>
public sealed record RecordQueryFilter;

/// <summary>One resolved sort term of a typed records read.</summary>
public sealed record RecordQuerySort;

/// <summary>A row of another entity that still points at one of the given child records.</summary>
public sealed record InboundReference;

/// <summary>Outcome of a bulk hard delete: the ids removed, and those skipped because they changed after the bound.</summary>
public sealed record BulkDeleteOutcome;

/// <summary>Records of one entity whose references were unlinked by a delete, drained for follow-up.</summary>
public sealed record UnlinkedReferences;
