/*
 * Positional records carrying the data for uploading a function's code bundle, rolling back to a
 * deploy, listing replicas through a filter, and stopping a replica with a reason.
 */
namespace VelbeTec.Platform.Application.Functions;

public sealed record CodeFileDto(string Path, string Content);

/// <summary>
/// Record equality compares SourceBundle by Stream reference, not by its bytes.
/// </summary>
public sealed record UploadCodeRequest(
    string Runtime,
    string FunctionType,
    string Sha256,
    long BundleSizeBytes,
    Stream SourceBundle,
    string UploadedBy);

public sealed record RollbackRequest(string DeployId);

public sealed record ReplicaDto(
    string Id,
    string FunctionId,
    string DeployId,
    string Region,
    string Status,
    DateTime? StartedAt,
    long UptimeS,
    int MemPeakMb,
    int MemCapMb,
    int CpuAvg15m,
    long InvocationsLifetime,
    DateTime? LastErrorAt,
    string? LastError,
    string? ExitReason);

/// <summary>
/// Only Env may be omitted; it defaults to null.
/// </summary>
public sealed record ReplicasFilter(
    string FunctionId,
    string Region,
    string Status,
    string? Env = null);

public sealed record StopReplicaRequest(string Reason);
