namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// Stable handle to the physical-schema operation that governs a catalog element.
/// The <see cref="Kind"/> field tells the consumer which subsystem owns the
/// referenced operation.
/// </summary>
public sealed record SchemaOperationRef(
    string ProjectId,
    string Env,
    string OperationId,
    string Kind);
