namespace VelbeTec.Platform.Application.Projects;

using VelbeTec.Platform.Application.Common;
using Domain;
using Domain.Organization;

// Application-layer DTO for a project env, with a `pending` envelope so the UI can
// render "applying…" / "failed" badges while an async deploy or delete runs.
// PendingStateDto lives in Application.Common so any resource can reuse it.
public sealed record ProjectEnvDto(
    string Id,
    string ProjectId,
    string Name,
    string State,
    string? CreatedFromEnvId,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    DateTime? DeletedAt,
    PendingStateDto? Pending,
    string? DeleteError,
    ProjectEnvCopyResultDto? CopyResult,
    bool DeployUnlinked,
    DateTime? DeployRelinkedAt,
    DateTime? PurgeAt = null,
    bool PurgeHeld = false,
    bool LocalDevelopment = false
);

// Success-path copy summary.
public sealed record ProjectEnvCopyResultDto(
    IReadOnlyList<ProjectEnvSkippedFunctionDto> SkippedFunctions,
    IReadOnlyList<string> UnresolvedSecretBindings,
    string? Error
);

// Functions skipped during a copy; not an error.
public sealed record ProjectEnvSkippedFunctionDto(
    string FunctionId,
    string Slug,
    string Reason = "never_deployed"
);

/// <summary>
/// Create carries only a name. The other ProjectEnvDto fields are not part of the request.
/// </summary>
public sealed record ProjectEnvCreateRequest(string Name);

/// <summary>
/// Serializes as an object with the items under Data, not as a bare array.
/// </summary>
public sealed record ProjectEnvListDto(IReadOnlyList<ProjectEnvDto> Data);
