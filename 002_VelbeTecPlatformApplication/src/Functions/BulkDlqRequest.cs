namespace VelbeTec.Platform.Application.Functions;

/// <summary>Batch DLQ operation on the given event ids: <c>retry</c> (re-dispatch each
/// event) or <c>discard</c> (drop them).</summary>
public sealed record BulkDlqRequest(IReadOnlyList<string> Ids, string Action);
