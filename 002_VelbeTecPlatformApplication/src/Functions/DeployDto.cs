namespace VelbeTec.Platform.Application.Functions;

/// <summary>
/// A deploy history record.
/// </summary>
public sealed record DeployDto(
    string Id,
    string Sha,
    string ShortSha,
    string Revision,
    string Branch,
    string Env,
    string Status,
    string BuildStatus,
    string BuildError,
    DateTime StartedAt,
    DateTime? FinishedAt,
    double? DurationS,
    string DeployedBy,
    string CommitMessage,
    IReadOnlyList<string> FunctionsDeployed,
    IReadOnlyList<string> FunctionsFailed,
    int? InFlightRequests = null,
    DateTime? DeployedAt = null,
    string? Tag = null,
    string? BuildLogUrl = null);

/// <summary>Body of a request to deploy a given commit.</summary>
public sealed record DeployFromCommitRequest(string? Sha, string? Branch, string? Env);

/// <summary>Body of a promote request - the ids of the functions to promote.</summary>
public sealed record PromoteDeployRequest(IReadOnlyList<string>? FunctionIds);
