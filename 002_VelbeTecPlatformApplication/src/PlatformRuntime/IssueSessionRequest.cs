/*
 * Immutable input for issuing a session, keyed by function slug and player.
 */
namespace VelbeTec.Platform.Application.PlatformRuntime;

/// <summary>
/// TtlMinutes has no default and must be passed, even as null, while ProjectId and Env may be
/// omitted.
/// </summary>
public sealed record IssueSessionRequest(
    string FunctionSlug,
    string PlayerId,
    string DisplayName,
    int? TtlMinutes,
    string? ProjectId = null,
    string? Env = null);
