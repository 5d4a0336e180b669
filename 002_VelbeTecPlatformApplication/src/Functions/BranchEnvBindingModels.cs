/*
 * Shapes for branch-to-environment bindings: a full read record, its list wrapper, and create and
 * patch request bodies whose fields are all nullable.
 */
namespace VelbeTec.Platform.Application.Functions;

public sealed record BranchEnvBindingDto(
    string Id,
    string ProjectId,
    string Branch,
    string EnvId,
    string EnvName,
    bool Enabled,
    DateTime CreatedAt,
    DateTime UpdatedAt);

public sealed record BranchEnvBindingListDto(
    IReadOnlyList<BranchEnvBindingDto> Data);

public sealed record BranchEnvBindingCreateRequest(
    string? Branch,
    string? EnvId,
    bool? Enabled);

/// <summary>
/// Patch has no Branch field, so a patch request can carry only an environment and an enabled flag.
/// </summary>
public sealed record BranchEnvBindingPatchRequest(
    string? EnvId,
    bool? Enabled);
