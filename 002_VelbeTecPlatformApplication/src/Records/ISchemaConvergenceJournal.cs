namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// The platform's reporter for schema-operation progress.
/// <see cref="ApplyTeardownAsync"/> is synchronous and destructive; <see cref="ConvergeAsync"/> is passive and
/// best-effort.</summary>
public interface ISchemaConvergenceJournal
{
    /// <summary>Drops the storage named by the intents and journals the operation. The rows describing the
    /// dropped storage are removed by <paramref name="persistMetadata"/>.</summary>
    Task ApplyTeardownAsync(
        SchemaOperationRef operation,
        IReadOnlyList<RecordsTeardownIntent> intents,
        Func<CancellationToken, Task> persistMetadata,
        CancellationToken ct);

    /// <summary>Reports a settled schema operation. Best-effort.</summary>
    Task ConvergeAsync(SchemaOperationRef operation, CancellationToken ct);
}
