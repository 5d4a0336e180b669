namespace VelbeTec.Platform.Application.Abstractions;

/// <summary>
/// What one enqueue needs from a route handler.
/// </summary>
public sealed record EnqueueBuildRequest(
    string ProjectId,
    string FunctionId,
    string Runtime,
    string FunctionType,
    string Sha256,
    long BundleSizeBytes,
    Stream SourceBundle,
    string UploadedBy);
