namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// Thrown when a mandatory physical-schema reconcile did not converge. Carries
/// the full <see cref="SchemaReconcileOutcome"/> so the caller can surface each
/// failed element rather than a single opaque error.
/// </summary>
public sealed class SchemaReconcileException : Exception
{
    public SchemaReconcileOutcome Outcome { get; }
    public string ProjectId { get; }
    public string Env { get; }

    /// <summary>
    /// Builds a one-line message with every failed element inline. For example, two errors after 5
    /// operations give "... 2 element(s) failed after 5 operation(s) — T1 (e1): m1; T2 (e2): m2".
    /// </summary>
    private static string Describe(string projectId, string env, SchemaReconcileOutcome outcome)
    {
        return $"physical-schema reconcile did not converge for project {projectId} env {env}: {outcome.Errors.Count} element(s) failed after {outcome.Operations} operation(s) — " +
               string.Join("; ", outcome.Errors.Select(e => $"{e.Target} ({e.EntityId}): {e.Message}"));
    }
}
