namespace VelbeTec.Platform.Application.Common;

/// <summary>
/// The concrete deploy process behind one logical platform revision.
/// </summary>
public sealed record PlatformRevisionInstance(
    string Service,
    string? Scope,
    string Revision,
    string InstanceId,
    string? BuildSha,
    DateTime StartedAt);
