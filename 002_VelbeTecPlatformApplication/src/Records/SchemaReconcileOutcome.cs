namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// The outcome of converging a project's physical schema to its declared
/// model. An empty <see cref="Errors"/> means every drifted element reconciled
/// cleanly; otherwise each failed element is reported individually.
/// </summary>
public sealed record SchemaReconcileOutcome(
    int Operations,
    IReadOnlyList<SchemaReconcileError> Errors)
{
    /// <summary>
    /// Success depends only on Errors, so a run with zero operations and no errors still counts as
    /// succeeded.
    /// </summary>
    public bool Succeeded => Errors.Count == 0;
    /// <summary>
    /// Shared instance with zero operations and an empty error array, so Succeeded is true.
    /// </summary>
    public static SchemaReconcileOutcome NoOp { get; } = new(0, Array.Empty<SchemaReconcileError>());
}

/// <summary>
/// One catalog element that failed to converge, with its target and the
/// underlying error.
/// </summary>
public sealed record SchemaReconcileError(
    string EntityId,
    string Target,
    string Message,
    Exception? Exception = null);
