/*
 * Declares copying one project's data from a source to a destination environment. The result
 * counts rows, owned objects, bytes and dangling objects, and lists per-reference failures.
 */
namespace VelbeTec.Platform.Application.Records;

/// <summary>Copies Own Server Data between environments.</summary>
public interface IEnvDataPlaneCopier
{
    Task<EnvDataCopyResult> CopyAsync(
        string projectId,
        string sourceEnv,
        string destinationEnv,
        IReadOnlyDictionary<string, string> schemaRefRemapByCollection,
        CancellationToken ct);
}

/// <summary>Logical data and blob-copy outcomes.</summary>
public sealed record EnvDataCopyResult(
    int Rows,
    int OwnedObjects,
    long Bytes,
    int DanglingObjects,
    IReadOnlyList<EnvDataCopyFailure> Failures);

/// <summary>
/// Each failure names the reference it concerns and carries a reason and a message.
/// </summary>
public sealed record EnvDataCopyFailure(
    string ReferenceId,
    string Reason,
    string Message);
