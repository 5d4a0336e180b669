namespace VelbeTec.Platform.Application.Uploads;

/// <summary>The presign request body: the client's claims about the file.</summary>
public sealed record CreateUploadRequest(
    string Kind,
    string Filename,
    string ContentType,
    long SizeBytes);
