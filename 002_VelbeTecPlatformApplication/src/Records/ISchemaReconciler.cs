namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// Converges the live physical database (a schema) to the env's declared
/// model, and reconciles the declared constraints.
/// </summary>
public interface ISchemaReconciler
{
    /// <summary>
    /// Synchronizes the physical schema of one environment with the declared model.
    /// </summary>
    Task<SchemaReconcileOutcome> SynchronizeAsync(
        string projectId, string env, CancellationToken ct);

    /// <summary>
    /// Synchronizes the physical schema of a project without naming an environment.
    /// </summary>
    Task<SchemaReconcileOutcome> SynchronizeAsync(
        string projectId, CancellationToken ct);

    /// <summary>
    /// Reconciles the declared constraints. By default this runs the
    /// project-wide <see cref="SynchronizeAsync(string,CancellationToken)"/>.
    /// </summary>
    Task<SchemaReconcileOutcome> SynchronizeConstraintsAsync(
        string projectId, CancellationToken ct) =>
        SynchronizeAsync(projectId, ct);
}
