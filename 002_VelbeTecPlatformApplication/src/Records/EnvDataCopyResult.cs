namespace VelbeTec.Platform.Application.Records;

/// <summary>
/// Outcome of an environment data copy (ADR-0016 A8 / T3.8): how many
/// collections were copied, the total documents written, and how many indexes
/// were recreated on the destination.
/// </summary>
public sealed record EnvDataCopyResult(
    int CollectionsCopied,
    long DocumentsCopied,
    int IndexesCopied);
