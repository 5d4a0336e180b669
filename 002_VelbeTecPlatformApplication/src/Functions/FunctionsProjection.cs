/*
 * Holds read-side records for functions: a deployed version reference and list filters whose page
 * size defaults to PageLimit.Default.
 */
using VelbeTec.Platform.Application.Common;

namespace VelbeTec.Platform.Application.Functions;

/// <summary>
/// Identifies a deployment by id and commit sha, with its time, deployer and commit message.
/// </summary>
public sealed record VersionRefDto(
    string DeployId,
    string Sha,
    System.DateTime DeployedAt,
    string DeployedBy,
    string CommitMessage);

// Filters for the project-scoped function list and autocomplete.
public sealed record FunctionsFilter(
    string? Status,
    string? TriggerType,
    bool? Deprecated,
    bool? HasLocalOverride,
    string? Kind,
    string? Q,
    string? Cursor,
    int Limit = PageLimit.Default);
