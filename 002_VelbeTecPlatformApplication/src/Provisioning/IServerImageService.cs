namespace VelbeTec.Platform.Application.Provisioning;

using VelbeTec.Platform.Application.Records;
using VelbeTec.Platform.Application.Functions;

/// <summary>Operator-facing API over one project's server images.</summary>
public interface IServerImageService
{
    Task<ServerImageListDto> ListAsync(string projectId, CancellationToken ct);
    Task<ServerImageCredentialsDto> IssueCredentialsAsync(
        string projectId, OperatorRef actor, CancellationToken ct);
    Task DeleteTagAsync(string projectId, string image, string tag, OperatorRef actor, CancellationToken ct);
    /// <summary>Runs image retention and returns the number of versions it removed.</summary>
    Task<int> RunRetentionAsync(CancellationToken ct);
}
